/*
 * A die-roll special. Removal stages RemoveTargetWithDieRoll. Finish then stages a fate gain of 3
 * plus one die, followed by a Case-type damage change of 2 through ChangeTypeDamageAfterVictory
 * with its all flag false.
 */
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class ConsultTheParanet : TargetSpecialWithDieRoll
    {
        /// <summary>
        /// These are fixed per class, and Finish reads them in place of constructor arguments.
        /// </summary>
        readonly TargetType CardType = TargetType.Case;
        readonly int TargetAdjustment = 2;

        public ConsultTheParanet()
        {
            BaseAmount = 3;
            Dice = 1;
            RollType = DiceRollType.Fate;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal)
        {
            // Add X + Dx to mission score
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(BaseAmount + diceRollTotal, false));
            // Increase the value of Case cards by Y for this showdown
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ChangeTypeDamageAfterVictory(CardType, TargetAdjustment, false));
        }
    }
}
