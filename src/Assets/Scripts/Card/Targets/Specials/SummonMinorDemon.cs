/*
 * On removal, stages a ChooseDrawOrGainFate state for the active character with the arguments 2
 * and 6.
 */
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using MIMELIO.Data;

namespace MIMELIO.Card
{
    public class SummonMinorDemon : TargetSpecial
    {
        public SummonMinorDemon()
        {
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;

            PlaySequencer.Instance.StageState(new PlayState.ChooseDrawOrGainFate(gameState.ActiveCharacterId, 2, 6));
        }
    }
}
