/*
 * A die-roll target special. Removal stages RemoveTargetWithDieRoll. When the two-dice fate roll
 * finishes, Finish stages a fate gain of BaseAmount (3) plus the dice total, then 3 effect damage
 * to the value held in MavrasScourge.
 */
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class GetHelpFromEbenezar : TargetSpecialWithDieRoll
    {
        public GetHelpFromEbenezar(int mavrasScourge)
        {
            BaseAmount = 3;
            Dice = 2;
            RollType = DiceRollType.Fate;
            MavrasScourge = mavrasScourge;
        }

        public int MavrasScourge
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal)
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(BaseAmount + diceRollTotal, false));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(MavrasScourge, 3));
        }
    }
}
