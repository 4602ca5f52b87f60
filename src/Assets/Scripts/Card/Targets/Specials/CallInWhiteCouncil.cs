/*
 * A die-roll target special. Removal stages RemoveTargetWithDieRoll for this card. When the
 * two-dice fate roll completes, Finish stages a fate gain of 3 plus the dice total, then 2 effect
 * damage to the value held in Corpsetaker.
 */
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class CallInWhiteCouncil : TargetSpecialWithDieRoll
    {
        public CallInWhiteCouncil(int corpsetaker)
        {
            Corpsetaker = corpsetaker;
            BaseAmount = 3;
            Dice = 2;
            RollType = DiceRollType.Fate;
        }

        public int Corpsetaker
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
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(3 + diceRollTotal, false));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Corpsetaker, 2));
        }
    }
}
