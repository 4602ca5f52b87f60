/*
 * Holds while a focused action card still needs its dice rolled. Zoom on the target board and hand
 * and target picking are on, and the card's modifiers are highlighted. Picking a target only warns
 * that the roll must come first. Cancelling queues UnfocusHandCard and then SelectAction for the
 * same player, and ends the state.
 */
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState {
    public class ResolveActionCardRolls : ViewStateNode {

        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly int _cardId;

        public ResolveActionCardRolls(int playerIdx, CharacterId deckId, int cardId) {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _cardId = cardId;
        }

        public override void Start() {
            RegisterHandlers(this);
            var table = Table.Instance;
            table.TargetBoard.CanZoom = true;
            table.TargetBoard.CanPick = true;
            table.HandView.CanZoom    = true;

            var card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            table.HighlightActionModifiers(card);
        }

        protected override void Cleanup() {
            var table = Table.Instance;
            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom    = false;
        }

        public void HandleMessage(CancelHandCard message) {
            // Unfocus is queued ahead of SelectAction.
            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
            End();
        }

        /// <summary>
        /// The state stays active after the warning.
        /// </summary>
        public void HandleMessage(SelectTargetCard message) {
            Table.Instance.WarnMustRoll();
        }

    }

}
