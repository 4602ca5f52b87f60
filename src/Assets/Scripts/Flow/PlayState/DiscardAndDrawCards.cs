/*
 * Lets the active character discard between a minimum and a maximum number of hand cards, one at a
 * time, and then draw as many cards as were discarded. Start and Restart register message
 * handlers. If the active player is local they queue a discard prompt, and otherwise a waiting
 * message. Each HandCardSelected message either discards one card and prompts again, or stops the
 * loop. When the loop finishes, a DrawCards node is staged for the discard count and this node
 * ends. The count survives Restart, so a resumed node's prompt reflects the cards already
 * discarded.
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
    public class DiscardAndDrawCards : PlayStateNode {
        [SerializeField]
        private CharacterId _deckId;
        [SerializeField]
        private int _minCards;
        [SerializeField]
        private int _maxCards;
        /// <summary>
        /// Cards discarded so far. Start resets it but Restart does not, so a restarted node
        /// continues from its earlier count.
        /// </summary>
        [SerializeField]
        private int _discardCount;

        private ViewStateNode _waitState;

        public DiscardAndDrawCards(CharacterId deckId, int minCards, int maxCards) {
            _deckId = deckId;
            _minCards = minCards;
            _maxCards = maxCards;
        }
        /// <summary>
        /// The deck is taken from whichever character is active when the node is built, and it
        /// stays fixed after that.
        /// </summary>
        public DiscardAndDrawCards(int minCards, int maxCards) {
            Session session = Session.Instance;
            _deckId = session.GameState.ActiveCharacterId;
            _minCards = minCards;
            _maxCards = maxCards;
        }
        
        public override void Start() {
            this.RegisterHandlers(this);
            _discardCount = 0;
            var session = Session.Instance;
            if (session.ActivePlayerIsLocal) {
                // The third argument allows stopping without a discard. Nothing has been discarded
                // yet, so it is true only when a minimum of zero is allowed.
                ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, _deckId, _minCards == 0, false));
            } else {
                _waitState = new WaitWithMessage("Play-Wait-Discard", _deckId);
                ViewSequencer.Instance.EnqueueState(_waitState);
            }
        }
        protected override void Restart() {
            this.RegisterHandlers(this);
            if (Session.Instance.ActivePlayerIsLocal) {
                // Example: with _minCards 2 and one card already discarded, 1 >= 2 is false, so
                // stopping is not offered yet.
                ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, _deckId, _discardCount >= _minCards, false));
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
            // An Undefined deck id means the player stopped instead of picking a card.
            if (message.DeckId != CharacterId.Undefined) {
                DiscardSelected(message.DeckId, message.CardId);
            } else {
                // The STOP Rule wasn't used
                if (_waitState != null) {
                    _waitState.End();
                    _waitState = null;
                }
                DrawCards(_discardCount);
            }
        }
        private void DiscardSelected(CharacterId deckId, int cardId) {
            PlayerActionHelper.DiscardCard(deckId, cardId);
            _discardCount++;
            // Example: with _maxCards 3, the third discard raises the count to 3, and the node
            // draws instead of prompting again.
            if (_discardCount < _maxCards) {
                if (Session.Instance.ActivePlayerIsLocal) {
                    ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, deckId, _discardCount >= _minCards, false));
                }
                // otherwise we just leave because we're already waiting for the server to send the 
                // message activating this callback
            } else {
                if (_waitState != null) {
                    _waitState.End();
                    _waitState = null;
                }
                DrawCards(_discardCount);
            }
        }
        /// <summary>
        /// A count of zero stages no draw, but End still runs so the flow moves on.
        /// </summary>
        private void DrawCards(int count) {
            if (count > 0) {
                var gameState = Session.Instance.GameState;
                PlaySequencer.Instance.StageState(new DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, count));
            }
            End();
        }
    }
}
