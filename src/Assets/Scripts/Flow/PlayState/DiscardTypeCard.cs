/*
 * Makes the active character discard one card of a given action type, without the option to stop.
 * The deck is looked up from the active player and character indexes when Start runs, not when the
 * node is built. The choice comes back as either a HandCardSelected or a CardsSelected message.
 * Either one discards the card, closes the wait view if there is one, and ends the node.
 */
using System;
using UnityEngine;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class DiscardTypeCard : PlayStateNode {
        [SerializeField]
        private ActionType _actionType;

        private ViewStateNode _waitState;

        public DiscardTypeCard(ActionType actionType) {
            _actionType = actionType;
        }
        
        public override void Start() {
            this.RegisterHandlers(this);
            var session = Session.Instance;
            var gameState = session.GameState;
            var deckId = gameState.GetCharacterId(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx);
            if (session.ActivePlayerIsLocal) {
                // Passing false as the third argument does not offer stopping, unlike the
                // optional-discard nodes that pass their own condition here.
                ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(_actionType, deckId, false, false));
            } else {
                _waitState = new WaitWithMessage("Play-Wait-Discard", deckId);
                ViewSequencer.Instance.EnqueueState(_waitState);
            }
        }

        public override void EndGame() {
            if (!Session.Instance.ActivePlayerIsLocal) {
                if (_waitState != null) {
                    _waitState.End();
                    _waitState = null;
                }
                End();
            }
        }
        public void HandleMessage(HandCardSelected message) {
            PlayerActionHelper.DiscardCard(message.DeckId, message.CardId);
            if (_waitState != null) {
                _waitState.End();
                _waitState = null;
            }
            End();
        }

        public void HandleMessage(CardsSelected message) {
            // Only the first selected card is read and discarded.
            PlayerActionHelper.DiscardCard(message.Cards[0].DeckId, message.Cards[0].CardId);
            if (_waitState != null) {
                _waitState.End();
                _waitState = null;
            }
            End();
        }
    }
}
