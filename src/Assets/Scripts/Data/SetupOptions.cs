/*
 * Serializable game setup choices with defaults: Wizard difficulty, one player and normal table
 * talk. Characters and Variants are two-slot arrays that start filled (Undefined ids and new
 * selections), so indices 0 and 1 exist from the start; Harry variants start empty.
 */
using System;
using System.Collections.Generic;

namespace MIMELIO.Data {
[System.Serializable]
public class SetupOptions {
  public GameType GameType;
  public Difficulty Difficulty = Difficulty.Wizard;
  public int NumberOfPlayers = 1;
  public BookId BookId;
  public bool SolitaireExtraCard;
  public CharacterId[] Characters = new CharacterId[2] { CharacterId.Undefined, CharacterId.Undefined };
  public TableTalkMode TableTalkMode = TableTalkMode.Normal;
  public VariantSelection[] Variants = new VariantSelection[2] { new VariantSelection(), new VariantSelection() };
  public List<int> HarryVariants = new List<int>();
  public String Password = String.Empty;
}
}
