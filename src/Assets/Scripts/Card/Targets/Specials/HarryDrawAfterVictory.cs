/*
 * Outside a showdown, removal stages a draw of NumberOfCards for HarryDresden, addressed by
 * character id rather than by the active indexes. During a showdown it does nothing.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;

namespace MIMELIO.Card
{
    public class HarryDrawAfterVictory : TargetSpecial
    {
        public HarryDrawAfterVictory(int numberOfCards)
        {
            NumberOfCards = numberOfCards;
        }

        public int NumberOfCards
        {
            get;
            private set;
        }

        public override void OnRemove()
        {
            GameState gameState = Session.Instance.GameState;
            if (gameState.InShowdown) return;

            PlaySequencer.Instance.StageState(
                new PlayState.DrawCards(CharacterId.HarryDresden, NumberOfCards));
        }
    }
}
