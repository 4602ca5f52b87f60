/*
 * Lets the active character discard one hand card in exchange for taking a specific card back from
 * the discard pile into hand, or decline the exchange. Start and Restart register handlers. If the
 * active player is local they queue a discard prompt with stopping allowed, and otherwise a wait
 * message. A HandCardSelected message naming a real deck discards that card and then moves the
 * kept card from discards to hand. An Undefined deck ends the node with neither action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class DiscardToKeepCard : PlayStateNode {
        [SerializeField]
        private CharacterId _deckId;

        private ViewStateNode _waitState;

        [SerializeField]
        private List<PlayerCardId> _keepCards = new List<PlayerCardId>(1);

        public DiscardToKeepCard(CharacterId deckId, PlayerCardId keepCard) {
            _deckId = deckId;
            _keepCards.Add(keepCard);
        }
        /// <summary>
        /// The deck is the character that is active when the node is built.
        /// </summary>
        public DiscardToKeepCard(int minCards, int maxCards, PlayerCardId keepCard) {
            Session session = Session.Instance;
            _deckId = session.GameState.ActiveCharacterId;
            _keepCards.Add(keepCard);
        }
        
        public override void Start() {
            this.RegisterHandlers(this);
            var session = Session.Instance;
            if (session.ActivePlayerIsLocal) {
                // The third argument is true, so the player can decline the exchange from the
                // first prompt.
                ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, _deckId, true, false));
            } else {
                _waitState = new WaitWithMessage("Play-Wait-Discard", _deckId);
                ViewSequencer.Instance.EnqueueState(_waitState);
            }
        }
        protected override void Restart() {
            this.RegisterHandlers(this);
            if (Session.Instance.ActivePlayerIsLocal) {
                ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, _deckId, true, false));
            } else {
                _waitState = new WaitWithMessage("Play-Wait-Discard", _deckId);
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
            // A card from any real deck counts as the discard. Only the Undefined id means the
            // offer was declined.
            if (message.DeckId != CharacterId.Undefined) {
                DiscardSelected(message.DeckId, message.CardId);
            } else {
                // The STOP Rule wasn't used
                if (_waitState != null) {
                    _waitState.End();
                    _waitState = null;
                }
                End();
            }
        }
        private void DiscardSelected(CharacterId deckId, int cardId) {
            PlayerActionHelper.DiscardCard(deckId, cardId);
            // The wait view is closed before the kept card moves, so the remote side stops waiting
            // once the exchange happens.
            if (_waitState != null) {
                _waitState.End();
                _waitState = null;
            }
            KeepCard();
        }
        private void KeepCard() {
            // The kept card goes to _deckId's hand, the deck fixed at construction, not to the
            // deck of the selected card.
            PlayerActionHelper.DrawFromDiscardsToHand(_deckId, _keepCards);
            End();
        }
    }
}
