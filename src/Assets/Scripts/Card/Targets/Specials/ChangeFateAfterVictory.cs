/*
 * A die-roll target special that changes available fate by a fixed amount plus an optional dice
 * total once its roll completes. Finish writes the result into the game state itself. It clamps
 * the result to the range 0 to Constants.TotalFate, sets SpentFate to the remainder, and then
 * enqueues a ShowFateChange view.
 */
using System;
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class ChangeFateAfterVictory : TargetSpecialWithDieRoll
    {
        public ChangeFateAfterVictory(int fateAdjustment)
        {
            RollType = DiceRollType.Fate;
            BaseAmount = fateAdjustment;
            // The one-argument form sets no dice; the two-argument form below takes a dice count.
            Dice = 0;
        }

        public ChangeFateAfterVictory(int fateAdjustment, int numDice)
        {
            RollType = DiceRollType.Fate;
            BaseAmount = fateAdjustment;
            Dice = numDice;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal)
        {
            Session s = Session.Instance;
            Data.GameState gameState = s.GameState;

            int fate = BaseAmount + diceRollTotal;
            int newFate = gameState.AvailableFate + fate;
            // Example: available 5 with a base of -8 and no dice gives -3. The Max step raises
            // this to 0, so SpentFate equals TotalFate.
            newFate = System.Math.Min(newFate, Constants.TotalFate);
            newFate = System.Math.Max(0, newFate);
            gameState.AvailableFate = newFate;
            gameState.SpentFate = Constants.TotalFate - newFate;
            Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.ShowFateChange(newFate, false));
        }
    }
}
