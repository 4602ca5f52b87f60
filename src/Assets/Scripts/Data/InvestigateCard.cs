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
    int rangeDice,
    ActionSpecial special = null,
    MIMELIO.SpecialSlot specialSlot = MIMELIO.SpecialSlot.None
  ): base(
    id,
    ActionType.Investigate,
    fps,
    fpDice,
    range,
    rangeDice,
    special,
    specialSlot
  ) {
    Damage = effect;
    DamageDice = effectDice;
  }
}

}
