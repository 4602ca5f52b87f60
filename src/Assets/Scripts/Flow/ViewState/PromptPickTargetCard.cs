/*
 * Prompts for one board card accepted by a caller-supplied filter and broadcasts the choice as
 * TargetSelected. Picking a card sends its id, while Done sends -1 so listeners can tell nothing
 * was picked. Both paths end the node, and Cleanup closes the prompt and disables picking and
 * zoom.
 */
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using System;

namespace MIMELIO.Flow.ViewState
{
    public class PromptPickTargetCard : ViewStateNode
    {
        private Func<TargetState, bool> _filter;
        private readonly string _promptKey;

        public PromptPickTargetCard(Func<TargetState, bool> filter, string promptKey)
        {
            _filter = filter;
            _promptKey = promptKey;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            table.PromptForATargetWithKey(_promptKey, IsValidTarget, Table.CloseButtonType.Done);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        /// <summary>
        /// Maps the filter's true or false onto Guaranteed or Invalid; no other validity is
        /// produced.
        /// </summary>
        private TargetValidity IsValidTarget(TargetState targetState)
        {
            return _filter(targetState) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            Session.Instance.Bridge.BroadcastMessage(new TargetSelected(message.CardId));
            End();
        }

        public void HandleMessage(Done message)
        {
            // -1 marks that the player closed the prompt without a pick.
            Session.Instance.Bridge.BroadcastMessage(new TargetSelected(-1));
            End();
        }
    }
}
