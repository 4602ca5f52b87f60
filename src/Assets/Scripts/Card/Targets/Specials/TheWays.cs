/*
 * Outside a showdown, removal stages one card draw for the active player and character, then a
 * PlayTheWays state for the active character. During a showdown it does nothing.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class TheWays : TargetSpecial
    {
        public TheWays()
        {
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;
            if (gameState.InShowdown) return;

            PlaySequencer.Instance.StageState(new PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
            PlaySequencer.Instance.StageState(new PlayState.PlayTheWays(gameState.ActiveCharacterId));
        }
    }
}
