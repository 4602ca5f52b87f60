/*
 * Runs a two-pick swap for the Harry talent on the target board. The first picked card is
 * remembered and highlighted, and a second, different card in the same row completes the choice,
 * which is broadcast as WizardPiPlayed with the row and both slots. A card id of -1 marks that no
 * first pick is held; CancelTargetCard resets to that, and SkipOptional broadcasts an empty
 * WizardPiPlayed.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.Flow.ViewState {
    public class PromptWizardPISelect : ViewStateNode {

        private TargetRow     _row;
        private TargetCardView _firstCardView;
        /// <summary>
        /// Holds -1 while no first card is chosen; HandleMessage(SelectTargetCard) branches on it.
        /// </summary>
        private int  _firstTargetCard = -1;
        private int  _firstTargetSlot = -1;

        public PromptWizardPISelect() { }

        public override void Start() {
            RegisterHandlers(this);
            var table = Table.Instance;
            table.ShowHarryTalentTargets();
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup() {
            var table = Table.Instance;
            table.EndHarryTalentPrompt();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        public void HandleMessage(SelectTargetCard message) {
            // No card has been selected yet
            if (_firstTargetCard == -1) {
                var table            = Table.Instance;
                var targetBoard      = table.TargetBoard;
                _firstTargetCard = message.CardId;
                // Fills _row and _firstTargetSlot from the card id, so the second pick can be
                // looked up within the same row.
                targetBoard.FindCardSlot(_firstTargetCard, out _row, out _firstTargetSlot);
                _firstCardView = targetBoard.GetCardView(_row, _firstTargetSlot);
                table.SelectHarryTalentSwapCard(_row, _firstTargetSlot);
            }
            // Second target chosen (picking the first card again is ignored)
            else if (message.CardId != _firstTargetCard) {
                var table            = Table.Instance;
                var targetBoard      = table.TargetBoard;
                int secondTargetSlot = -1;
                // Passes the first card's row as input, so the second slot is searched only in
                // that row.
                targetBoard.FindCardSlot(message.CardId, _row, out secondTargetSlot);
                _firstCardView.UnSelect();
                var session = Session.Instance;
                session.Bridge.BroadcastMessage(new WizardPiPlayed(_row, _firstTargetSlot, secondTargetSlot));
            }
        }

        public void HandleMessage(CancelTargetCard message) {
            // Cancel first target selection
            _firstTargetCard = -1;
            _firstCardView.UnSelect();
            _firstCardView = null;
            Table.Instance.DeselectHarryTalentSwapCard();
        }

        public void HandleMessage(SkipOptional message) {
            // A skip may arrive before any pick, so the view is unselected only if one exists.
            if (_firstCardView != null)
                _firstCardView.UnSelect();
            Session.Instance.Bridge.BroadcastMessage(new WizardPiPlayed());
        }

    }

}
