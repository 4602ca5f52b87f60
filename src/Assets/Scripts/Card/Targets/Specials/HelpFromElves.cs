/*
 * A die-roll special. Removal stages RemoveTargetWithDieRoll. When the two-dice roll finishes,
 * Finish stages a fate gain of 3 plus the total, then a UseOneDamageTalent state for the active
 * character with false, Foe and 2.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class HelpFromElves : TargetSpecialWithDieRoll
    {
        public HelpFromElves()
        {
            BaseAmount = 3;
            Dice = 2;
            RollType = DiceRollType.Fate;
        }

        public override void OnRemove()
        {
            PlaySequencer.Instance.StageState(new PlayState.RemoveTargetWithDieRoll(CardId));
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal)
        {
            Session s = Session.Instance;
            Data.GameState gameState = s.GameState;

            PlaySequencer.Instance.StageState(new PlayState.AdjustAvailableFate(BaseAmount + diceRollTotal, false));
            PlaySequencer.Instance.StageState(new PlayState.UseOneDamageTalent(gameState.ActiveCharacterId, false, TargetType.Foe, 2));
        }
    }
}
