/*
 * Holds a showdown's fate-cost options for foes and for cases, and decides whether a target can be
 * rolled against. DetermineRollableStatus reads the shared session game state and picks the case
 * or foe options by the card's type. It then asks CalcMaxDamage for the best damage affordable
 * with the available fate. ShowdownOption is the immutable cost, base and dice triple being
 * compared.
 */
using System;

namespace MIMELIO.Data {
public class Showdown {
  public ShowdownOption[] FoeOptions;
  public ShowdownOption[] CaseOptions;
  public Product.Id[] Products = new Product.Id[] { Product.Id.MIMELIO };

  /// <summary>
  /// Returns the highest BaseVal + Dice among the options costing no more than currentFPs. It
  /// returns 0 for null or when none are affordable. For example, options (2 FP, 3+2) and (4 FP,
  /// 5+3) with 3 fate give 5, because the second option is skipped.
  /// </summary>
  private int CalcMaxDamage(ShowdownOption[] options, int currentFPs) {
    if (options == null) {
      return 0;
    }

    var maxDamage = 0;
    for (int i = 0; i < options.Length; i += 1) {
      if (options[i].FPs > currentFPs) {
        continue;
      }
      var damage = options[i].BaseVal + options[i].Dice;
      if (damage > maxDamage) {
        maxDamage = damage;
      }
    }
    return maxDamage;
  }

  public int CalculateMaxFoeDamage(int currentFPs) {
    return CalcMaxDamage(FoeOptions, currentFPs);
  }

  public int CalculateMaxCaseDamage(int currentFPs) {
    return CalcMaxDamage(CaseOptions, currentFPs);
  }

  public RollableStatus DetermineRollableStatus(TargetState targetState) {
    var gameState = Session.Instance.GameState;
    var card = gameState.BookDeck.Cards[targetState.CardId];
    var cardRemainingValue = card.Value - targetState.Damage;
    var maxPossibleDamage = card.Type == TargetType.Case
      ? this.CalculateMaxCaseDamage(gameState.AvailableFate)
      : this.CalculateMaxFoeDamage(gameState.AvailableFate);
    // The checks run in order and the first match wins. An already rolled showdown is Failed even
    // if the damage would now suffice, and NoHits is reported only when some option is affordable.
    if (targetState.RolledShowdown) {
      return RollableStatus.Failed;
    }
    if (maxPossibleDamage == 0) {
      return RollableStatus.NoRolls;
    }
    if (targetState.Damage == 0) {
      return RollableStatus.NoHits;
    }
    if (maxPossibleDamage < cardRemainingValue) {
      return RollableStatus.Impossible;
    }
    if (!gameState.CanTargetBeDamagedByEffect(targetState, CharacterId.Undefined, targetState.Damage, maxPossibleDamage)) {
      return RollableStatus.Blocked;
    }
    return RollableStatus.Rollable;
  }
}

public class ShowdownOption {
  public readonly int FPs;
  public readonly int BaseVal;
  public readonly int Dice;
  public ShowdownOption(int fps, int baseVal, int dice) {
    this.FPs = fps;
    this.BaseVal = baseVal;
    this.Dice = dice;
  }
  public override string ToString() {
    return String.Format("{0} Fate = {1} [{2}]", this.FPs, this.BaseVal, this.Dice);
  }
}
}
