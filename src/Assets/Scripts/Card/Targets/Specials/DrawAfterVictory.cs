/*
 * Outside a showdown, removal stages a draw of NumberOfCards using the active player and character
 * indexes. During a showdown it does nothing.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class DrawAfterVictory : TargetSpecial
    {
        public DrawAfterVictory(int numberOfCards)
        {
            NumberOfCards = numberOfCards;
        }

        /// <summary>
        /// This is set once by the constructor and read at removal.
        /// </summary>
        public int NumberOfCards
        {
            get;
            private set;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;
            if (gameState.InShowdown) return;

            PlaySequencer.Instance.StageState(new PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, NumberOfCards));
        }
    }
}
