/*
 * Serializable player that owns an array of characters. Its queries scan that array for chosen
 * character ids, and one step merges the second character's draw pile into the first.
 */
using System;
using System.Collections.Generic;

namespace MIMELIO.Data {

[Serializable]
public class Player {
  public Character[] Characters;

  /// <summary>
  /// Needs at least two characters. The second pile is appended to the first list in place, and the
  /// second character then gets a new empty list, so no card ends up in both piles.
  /// </summary>
  public void ConsolidateDrawPile() {
    var drawPile = Characters[0].DrawPile;
    drawPile.AddRange(Characters[1].DrawPile);
    Characters[1].DrawPile = new List<PlayerCardId>();
  }

  /// <summary>
  /// Also true when a slot is still CharacterId.Undefined. This property and the next two read Id
  /// on every entry, so a null entry throws here, whereas PlaysCharacter skips nulls.
  /// </summary>
  public bool SelectedHarryOrRandom {
    get {
      for (var i = 0; i < Characters.Length; i += 1) {
        if(Characters[i].Id == CharacterId.Harry || Characters[i].Id == CharacterId.Undefined) {
          return true;
        }
      }
      return false;
    }
  }

  public bool SelectedHarry {
    get {
      for (var i = 0; i < Characters.Length; i += 1) {
        if (Characters[i].Id == CharacterId.Harry) {
          return true;
        }
      }
      return false;
    }
  }

  public bool SelectedRandom {
    get {
      for (var i = 0; i < Characters.Length; i += 1) {
        if (Characters[i].Id == CharacterId.Undefined) {
          return true;
        }
      }
      return false;
    }
  }

  public bool PlaysCharacter(CharacterId characterId) {
    foreach(var character in Characters) {
      if (character != null && character.Id == characterId) {
        return true;
      }
    }
    return false;
  }
}

}
