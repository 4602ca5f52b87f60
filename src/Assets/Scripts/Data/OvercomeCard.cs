/*
 * Builds an action card of fixed type ActionType.Overcome, forwarding fate points, range, their
 * dice and the optional special to the base.
 */
using MIMELIO.Card;

namespace MIMELIO.Data {

public class OvercomeCard: ActionCard {
  public OvercomeCard(
    int id,
    int fps,
    int fpDice,
    int range,
    int rangeDice,
    ActionSpecial special = null,
    MIMELIO.SpecialSlot type = MIMELIO.SpecialSlot.None
  ): base(
    id,
    ActionType.Overcome,
    fps,
    fpDice,
    range,
    rangeDice,
    special,
    type
  ) {
  }
}

}
