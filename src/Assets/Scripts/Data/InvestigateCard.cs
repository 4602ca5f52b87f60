/*
 * Builds an action card of fixed type ActionType.Investigate, forwarding fate, range and special
 * data to the base, and stores the effect value and its dice as Damage and DamageDice.
 */
using MIMELIO.Card;

namespace MIMELIO.Data {

public class InvestigateCard: ActionCard {
  public InvestigateCard(
    int id,
    int fps,
    int fpDice,
    int effect,
    int effectDice,
    int range,
    int rangeDice = 0,
    ActionSpecial special = null,
    MIMELIO.SpecialSlot type = MIMELIO.SpecialSlot.None
  ): base(
    id,
    ActionType.Investigate,
    fps,
    fpDice,
    range,
    rangeDice,
    special,
    type
  ) {
    Damage = effect;
    DamageDice = effectDice;
  }
}

}
