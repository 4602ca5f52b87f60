/*
 * On removal, stages one card draw for the active player and character, then an AssignCardDraw
 * state for one card. It does this even during a showdown.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class EatAtMcAnallys : TargetSpecial
    {
        public EatAtMcAnallys()
        {
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;

            PlaySequencer.Instance.StageState(new PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
            PlaySequencer.Instance.StageState(new Flow.PlayState.AssignCardDraw(1, false));

        }
    }
}
