/*
 * Tracks how one character's fate is spent across showdown cards. AddPlan keeps at most one entry
 * per card, and every add, replace or remove adjusts RemainingFate so that it stays TotalFate
 * minus the cost of all entries.
 */
using System;
using System.Collections.Generic;

namespace MIMELIO.Data {
[Serializable]
public class ShowdownPlan {
  public CharacterId CharacterId;
  public int TotalFate;
  public int RemainingFate;
  public bool Shared;
  public List<ShowdownPlanEntry> Entries = new List<ShowdownPlanEntry>();

  public ShowdownPlan(CharacterId characterId, int availableFate) {
    this.CharacterId = characterId;
    this.TotalFate = availableFate;
    this.RemainingFate = availableFate;
    this.Shared = true;
  }

  public void AddPlan(int cardId, ShowdownOption option) {
    for (int i = 0; i < Entries.Count; i += 1) {
      var entry = Entries[i];
      if (entry.CardId == cardId) {
        this.Entries[i] = new ShowdownPlanEntry(cardId, option);
        // A replacement charges only the cost difference. For example, swapping a 2-fate option
        // for a 5-fate one on the same card lowers RemainingFate by 3.
        this.RemainingFate -= option.FPs - entry.ShowdownOption.FPs;
        return;
      }
    }
    var entryToAdd = new ShowdownPlanEntry(cardId, option);
    this.Entries.Add(entryToAdd);
    this.RemainingFate -= option.FPs;
  }

  /// <summary>
  /// Refunds the removed option's cost; nothing changes if the card has no entry.
  /// </summary>
  public void RemovePlan(int cardId) {
    for (int i = 0; i < Entries.Count; i += 1) {
      var entry = Entries[i];
      if (entry.CardId == cardId) {
        this.Entries.RemoveAt(i);
        this.RemainingFate += entry.ShowdownOption.FPs;
        return;
      }
    }
  }
}

[Serializable]
public class ShowdownPlanEntry {
  public int CardId;
  public ShowdownOption ShowdownOption;
  public ShowdownPlanEntry(int cardId, ShowdownOption option) {
    CardId = cardId;
    ShowdownOption = option;
  }
}
}
