/*
 * Shows movable cards of one type and lets the player pick one and then a destination within a
 * range in the same row. It broadcasts a CardMoved with the row and both slots. _firstTargetCard
 * at -1 means no card is chosen yet, and picking the chosen card again does nothing. Cancel clears
 * the choice and deselects the swap card on the table. A skip broadcasts a CardMoved with no
 * arguments. Cleanup closes the move prompt and disables picking and zoom.
 */
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;

namespace MIMELIO.Flow.ViewState
{
    public class PromptMoveTypeCard : ViewStateNode
    {
        private int _firstTargetCard = -1;
        private int _firstTargetSlot = -1;
        /// <summary>
        /// Range handed to the destination chooser around the first card's slot.
        /// </summary>
        private int _range;
        private TargetType _cardType;
        private TargetRow _row;
        private TargetCardView _firstCardView;

        public PromptMoveTypeCard(TargetType cardType, int range)
        {
            _range = range;
            _cardType = cardType;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            table.ShowMoveCardTargets(_cardType);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndMoveCardPrompt();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            if (_firstTargetCard == -1)
            {
                Table table = Table.Instance;
                TargetBoard targetBoard = table.TargetBoard;

                _firstTargetCard = message.CardId;
                targetBoard.FindCardSlot(_firstTargetCard, out _row, out _firstTargetSlot);
                _firstCardView = targetBoard.GetCardView(_row, _firstTargetSlot);

                // The destination chooser is opened in the first card's row.
                table.SelectTargetMoveDestinationInRow(_row, _firstTargetSlot, _range);
            }
            else if (message.CardId != _firstTargetCard)
            {
                Table table = Table.Instance;
                TargetBoard targetBoard = table.TargetBoard;
                int secondSlot = -1;

                // The second card's slot is looked up in the first card's row.
                targetBoard.FindCardSlot(message.CardId, _row, out secondSlot);
                _firstCardView.UnSelect();

                // Broadcasts the move without calling End.
                Session.Instance.Bridge.BroadcastMessage(new CardMoved(_row, _firstTargetSlot, secondSlot));
            }
        }

        /// <summary>
        /// Returns to the first stage so a new card can be chosen.
        /// </summary>
        public void HandleMessage(CancelTargetCard message)
        {
            _firstTargetCard = -1;
            _firstCardView.UnSelect();
            _firstCardView = null;
            Table.Instance.DeselectMoveTargetSwapCard();
        }

        /// <summary>
        /// Unselects any chosen card before broadcasting the empty CardMoved.
        /// </summary>
        public void HandleMessage(SkipOptional message)
        {
            if (_firstCardView != null)
            {
                _firstCardView.UnSelect();
            }

            Session.Instance.Bridge.BroadcastMessage(new CardMoved());
        }
    }
}
