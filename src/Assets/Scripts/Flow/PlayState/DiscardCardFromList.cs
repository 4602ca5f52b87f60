/*
 * Asks the active player to discard one card from a given list of card ids, or waits for that
 * choice when the active player is remote. The choice can arrive as either a HandCardSelected or a
 * CardsSelected message. Either one discards the card, closes the wait view if there is one, and
 * ends the node. EndGame closes the node only when the active player is not local.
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
    public class DiscardCardFromList : PlayStateNode {
        [SerializeField]
        private CharacterId _deckId;
        [SerializeField]
        private List<int> _options;

        private ViewStateNode _waitState;

        public DiscardCardFromList(CharacterId deckId, List<int> options) {
            _deckId = deckId;
            _options = options;
        }

        public override void Start() {
            this.RegisterHandlers(this);
            var session = Session.Instance;
            if (session.ActivePlayerIsLocal) {
                ViewSequencer.Instance.EnqueueState(new PromptDiscardFromList(_deckId, _options));
            } else {
                _waitState = new WaitWithMessage("Play-Wait-Discard", _deckId);
                ViewSequencer.Instance.EnqueueState(_waitState);
            }
        }

        /// <summary>
        /// When the active player is local, this leaves the node running.
        /// </summary>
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
            // Only the first entry of the selection is read, so the message must carry at least
            // one card.
            PlayerActionHelper.DiscardCard(message.Cards[0].DeckId, message.Cards[0].CardId);
            if (_waitState != null) {
                _waitState.End();
                _waitState = null;
            }
            End();
        }
    }
}
