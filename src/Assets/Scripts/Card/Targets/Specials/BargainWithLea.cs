/*
 * Reacts when an action card is played on this target. A TakeAdvantage card with a nonzero locked
 * fate cost stages a fate gain of twice that cost. A null card or any other action type does
 * nothing.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class BargainWithLea : TargetSpecial
    {
        public BargainWithLea()
        {
        }

        public override void ActedUponBy(ActionCard actionCard)
        {
            if (actionCard != null)
            {
                if (actionCard.Type == ActionType.TakeAdvantage)
                {
                    Session s = Session.Instance;
                    GameState gameState = s.GameState;
                    // Example: a locked cost of 4 stages an adjustment of 8, while a cost of 0
                    // stages nothing.
                    if (gameState.LockedActionCardTotalFateCost != 0)
                    {
                        //double the fate cost in mission points
                        int missionPointsToAdd = gameState.LockedActionCardTotalFateCost * 2;

                        PlaySequencer.Instance.StageState(new PlayState.AdjustAvailableFate(missionPointsToAdd, false));
                    }
                }
            }
        }
    }
}
