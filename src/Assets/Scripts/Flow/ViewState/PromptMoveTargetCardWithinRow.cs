/*
 * Lets the player pick a target card, then a destination slot in that card's row, and broadcasts a
 * CardMoved with the row and both slots. The _sourceSlot field marks the stage: -1 means the
 * source is not picked yet. The first pick is limited to the row given at construction, unless
 * that row is Undefined, in which case any card is accepted. Done at either stage, or a
 * destination pick, broadcasts and ends the node.
 */
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptMoveTargetCardWithinRow : ViewStateNode
    {
        private int _sourceSlot = -1;
        private TargetRow _sourceRow;
        /// <summary>
        /// Construction row, kept to restore _sourceRow on cancel, because the first pick
        /// overwrites _sourceRow with the picked card's row.
        /// </summary>
        private readonly TargetRow _rowFilter;

        public PromptMoveTargetCardWithinRow(TargetRow row)
        {
            _sourceRow = row;
            _rowFilter = row;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            table.PromptForATargetWithKey("Play-Pick-Target-To-Move", IsSourceValid, Table.CloseButtonType.Done);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            Table table = Table.Instance;

            if (_sourceSlot == -1)
            {
                table.EndPromptForATarget();
                table.TargetBoard.FindCardSlot(message.CardId, out _sourceRow, out _sourceSlot);
                // Closes the source prompt and opens the destination chooser in the source's row,
                // passing 6 as the range.
                table.SelectTargetMoveDestinationInRow(_sourceRow, _sourceSlot, 6);
            }
            else
            {
                TargetBoard targetBoard = table.TargetBoard;
                int dest = -1;

                table.EndMoveCardPrompt();
                // Only the destination slot is used; the broadcast pairs it with the source row.
                targetBoard.FindCardSlot(message.CardId, out TargetRow destRow, out dest);

                Session.Instance.Bridge.BroadcastMessage(new CardMoved(_sourceRow, _sourceSlot, dest));
                End();
            }
        }

        public void HandleMessage(CancelTargetCard message)
        {
            // Returns to the source stage, restoring the row filter and reopening the first
            // prompt.
            _sourceSlot = -1;
            _sourceRow = _rowFilter;

            Table table = Table.Instance;
            table.EndMoveCardPrompt();
            table.PromptForATargetWithKey("Play-Pick-Target-To-Move", IsSourceValid, Table.CloseButtonType.Done);
        }

        public void HandleMessage(Done message)
        {
            // Closes whichever prompt belongs to the current stage.
            if (_sourceSlot == -1)
            {
                Table.Instance.EndPromptForATarget();
            }
            else
            {
                Table.Instance.EndMoveCardPrompt();
            }

            // Finishing without a move broadcasts a CardMoved with no arguments.
            Session.Instance.Bridge.BroadcastMessage(new CardMoved());
            End();
        }

        /// <summary>
        /// An Undefined row accepts every card. Otherwise a card passes only if its board row
        /// equals _sourceRow.
        /// </summary>
        public TargetValidity IsSourceValid(TargetState target)
        {
            if (_sourceRow == TargetRow.Undefined)
            {
                return TargetValidity.Guaranteed;
            }

            Table.Instance.TargetBoard.FindCardSlot(target.CardId, out var targetRow, out var targetSlot);
            return targetRow == _sourceRow ? TargetValidity.Guaranteed : TargetValidity.Invalid;
        }
    }
}
