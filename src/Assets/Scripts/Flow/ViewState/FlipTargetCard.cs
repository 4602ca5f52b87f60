/*
 * Flips a target card's view to its front or back and ends when the flip completes. The view is
 * found by locating the card's row and slot on the target board, and a sound plays as the flip
 * starts.
 */
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Flips a target card to its front or back.
    /// </summary>
    internal class FlipTargetCard : ViewStateNode
    {
        private readonly int _cardId;
        private readonly bool _toFront;

        public FlipTargetCard(int cardId, bool toFront)
        {
            _cardId = cardId;
            _toFront = toFront;
        }

        public override void Start()
        {
            TargetBoard board = Table.Instance.TargetBoard;
            board.FindCardSlot(_cardId, out TargetRow row, out int slot);
            TargetCardView cardView = board.GetCardsForRow(row)[slot];

            if (_toFront)
            {
                cardView.FlipToFront(End);
            }
            else
            {
                cardView.FlipToBack(End);
            }

            // The sound is played after the flip starts, not when it finishes.
            SoundLibrary.Instance.PlayFxSound(FxSound.DrawCard);
        }
    }
}
