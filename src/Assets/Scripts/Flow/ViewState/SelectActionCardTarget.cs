/*
 * Waits for the target of a focused action card. Start checks once whether the card's fate cost
 * fits the available fate, and highlights modifiers. It also offers the MollyCarpenter talent
 * button when the card needs dice and that talent is ready. Picking a target of a matching action
 * type broadcasts PlayHandCard, preceded by MichaelTalentFired when that talent applies.
 * Cancelling returns to SelectAction unless the action card is locked, and pressing the talent
 * button broadcasts MollyTalentRequested and ends the state.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.UI;
using MIMELIO.Local;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.ViewState {
    public class SelectActionCardTarget : ViewStateNode {

        private readonly int          _playerIdx;
        private readonly CharacterId  _deckId;
        private readonly int          _cardId;
        private readonly bool         _ignoreFate;
        /// <summary>
        /// Fixed in Start. It is true when _ignoreFate is set or the fate cost from
        /// ComputeActionCostRange is at most the available fate. For example, cost 3 with 2
        /// available gives false, so every target pick only warns.
        /// </summary>
        private          bool         _hasFate;
        private          ActionCard _card;

        public SelectActionCardTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFate = false) {
            _playerIdx  = playerIdx;
            _deckId     = deckId;
            _cardId     = cardId;
            _ignoreFate = ignoreFate;
        }

        public override void Start() {
            RegisterHandlers(this);

            var table = Table.Instance;
            table.TargetBoard.CanZoom = true;
            table.HandView.CanZoom    = true;

            var gameState = Session.Instance.GameState;
            _card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            gameState.ComputeActionCostRange(_card, out var fpCost, out var spCost);
            _hasFate = _ignoreFate || fpCost <= Session.Instance.GameState.AvailableFate;

            table.TargetBoard.CanPick = true;
            table.HighlightActionModifiers(_card);

            if (_card.RequiresDiceRolls && gameState.IsCharacterActive(CharacterId.MollyCarpenter) &&
                gameState.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady) {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }
        }

        protected override void Cleanup() {
            var table = Table.Instance;
            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom    = false;
        }

        private void OnMollyTalentRequest() {
            Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            Session.Instance.Bridge.BroadcastMessage(new MollyTalentRequested());
            End();
        }

        public void HandleMessage(SelectTargetCard message) {
            var session   = Session.Instance;
            var gameState = session.GameState;
            
            if (!_hasFate) {
                Table.Instance.WarnInsufficientFate();
                // Without enough fate the pick is refused and the state stays open.
                return;
            }
            var targetCard = StaticData.BookDecks[(int)gameState.BookId].Cards[message.CardId];
            // A target whose action type does not match the card is ignored silently.
            if (!targetCard.ActionTypeMatches(_card))
                return;

            // MichaelCarpenter's talent fires only when it is active and ready and the target lies
            // outside the card's normal range; its message goes out before PlayHandCard.
            if (gameState.IsCharacterActive(CharacterId.MichaelCarpenter) &&
                gameState.TalentForCharacterIsReady(CharacterId.MichaelCarpenter) &&
                PlayerActionHelper.IsTargetOutsideNormalActionRange(message.CardId, _deckId, _cardId)) {
                session.Bridge.BroadcastMessage(new MichaelTalentFired());
            }

            if (gameState.IsCharacterActive(CharacterId.MollyCarpenter)) {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }
            
            session.Bridge.BroadcastMessage(new PlayHandCard(_deckId, _cardId, message.CardId));
        }

        public void HandleMessage(CancelHandCard message) {
            var gameState = Session.Instance.GameState;
            // A locked action card cannot be cancelled, so the message is ignored.
            if (gameState.ActionCardLocked) {
                return;
            }

            if (gameState.IsCharacterActive(CharacterId.MollyCarpenter)) {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }

            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
            End();
        }

    }

}
