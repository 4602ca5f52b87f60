/*
 * Lets the player move one target card to another slot in its row. Start finds the card's row and
 * slot, keeps its view, and asks the table to offer destinations in that row within the given
 * range. Selecting any other card broadcasts CardMoved with the row, source slot and destination
 * slot, and SkipOptional broadcasts an empty CardMoved. CancelTargetCard deselects the source only
 * when the constructor allowed it.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using Debug = UnityEngine.Debug;

namespace MIMELIO.Flow.ViewState
{
    public class PromptMoveCard : ViewStateNode
    {
        private TargetRow _row;
        private readonly int _cardId;
        private readonly bool _canDeselectSource;
        private TargetCardView _cardView = null;
        private int _sourceSlot = -1;
        private int _range;
        private TargetType _cardType;
        
        public PromptMoveCard( int cardId, int range, bool canDeselectSource)
        {
            _range = range;
            _cardId = cardId;
            _canDeselectSource = canDeselectSource;
        }

        public override void Start()
        {
            this.RegisterHandlers( this );

            var table = Table.Instance;
            var board = table.TargetBoard;
            // The row and source slot are looked up once here; later selections reuse this row to
            // find the destination slot.
            board.FindCardSlot( _cardId, out _row, out _sourceSlot );
            _cardView = board.GetCardView(_row, _sourceSlot);
            
            table.SelectTargetMoveDestinationInRow( _row, _sourceSlot, _range );
            
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            var table = Table.Instance;
            table.EndMoveCardPrompt();

            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }
        
        public void HandleMessage( SelectTargetCard message )
        {
            // Selecting the moving card itself does nothing in this handler.
            if( message.CardId != _cardId)
            {
                var table = Table.Instance;
                var board = table.TargetBoard;

                int destination = -1;
                board.FindCardSlot(message.CardId, _row, out destination );
                
                // _cardView becomes null after a permitted deselect, hence the check.
                if (_cardView != null)
                {
                    _cardView.UnSelect();
                }
                
                Session.Instance.Bridge.BroadcastMessage( new CardMoved( _row, _sourceSlot, destination ) );
            }
        }

        public void HandleMessage( CancelTargetCard message )
        {
            if (_canDeselectSource)
            {
                _cardView.UnSelect();
                _cardView = null;
                Table.Instance.DeselectMoveTargetSwapCard();
            }
        }
        
        public void HandleMessage( SkipOptional message )
        {
            if (_cardView != null)
            {
                _cardView.UnSelect();
            }
            // The parameterless CardMoved reports that no move was made.
            Session.Instance.Bridge.BroadcastMessage( new CardMoved() );
        }
    }
}
