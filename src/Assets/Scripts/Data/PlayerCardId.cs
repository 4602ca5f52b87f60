/*
 * Value type naming a card by its deck (a CharacterId) and a card number. CompareTo orders by deck
 * first and then by number, so sorting groups each deck's cards together in card order.
 */
using System;

namespace MIMELIO.Data {

[Serializable]
public struct PlayerCardId: IComparable<PlayerCardId> {
  public CharacterId DeckId;
  public int CardId;
  public PlayerCardId(CharacterId deckId, int cardId) {
    DeckId = deckId;
    CardId = cardId;
  }
  public int CompareTo(PlayerCardId other) {
    if(DeckId < other.DeckId) {
      return -1;
    }
    if(DeckId > other.DeckId) {
      return 1;
    }
    if(CardId < other.CardId) {
      return -1;
    }
    if(CardId > other.CardId) {
      return 1;
    }
    return 0;
  }
}

}
