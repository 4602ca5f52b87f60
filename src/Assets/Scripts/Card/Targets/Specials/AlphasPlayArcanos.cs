/*
 * On removal, stages a ChooseDrawFromDeckOrDiscard state for the active character. It does so only
 * when ChooseDrawFromDeckOrDiscard.CheckCharactersHasDiscardOrDeckCards returns true for that
 * character.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class AlphasPlayArcanos : TargetSpecial
    {
        public AlphasPlayArcanos()
        {
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;

            bool hasDiscard, hasDeck;
            // When the check returns false, nothing is staged and removal has no further effect.
            if (PlayState.ChooseDrawFromDeckOrDiscard.CheckCharactersHasDiscardOrDeckCards(gameState.ActiveCharacterId, out hasDiscard, out hasDeck))
            {
                PlaySequencer.Instance.StageState(new PlayState.ChooseDrawFromDeckOrDiscard(gameState.ActiveCharacterId));
            }
            
        }
    }
}
