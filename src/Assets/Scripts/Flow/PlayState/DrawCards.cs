/*
 * Draws a number of cards from a character's draw pile into hand, then queues a view that shows
 * them arriving. The second constructor resolves a deck id to player and character indexes once,
 * at construction. Start only ends during a showdown. Otherwise it logs the draw, draws one card
 * at a time until the count is reached or a draw fails, sorts the hand, and passes the drawn ids
 * to the view.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class DrawCards : PlayStateNode {
        [SerializeField]
        private int _playerIdx;
        [SerializeField]
        private int _characterIdx;
        [SerializeField]
        private int _numberOfCards;

        public DrawCards(int playerIdx, int characterIdx, int numberOfCards) {
            _playerIdx = playerIdx;
            _characterIdx = characterIdx;
            _numberOfCards = numberOfCards;
        }

        public DrawCards(CharacterId characterId, int numberOfCards) {
            Session session = Session.Instance;
            GameState gameState = session.GameState;
            gameState.FindOwnerOfDeck(characterId, out _playerIdx, out _characterIdx);
            _numberOfCards = numberOfCards;
        }

        public override void Start() {
            var session = Session.Instance;
            GameState gameState = session.GameState;
            if (gameState.InShowdown) {
                End();
                return;
            }
            var player = gameState.Players[_playerIdx];
            var character = player.Characters[_characterIdx];
            // Sized for the full request. If drawing stops early, the remaining entries keep their
            // default value.
            var drawnCardIds = new PlayerCardId[_numberOfCards];
            GameLog.Instance.LogDrawCards(character.Id, _numberOfCards);
            for (int i = 0; i < _numberOfCards; i++) {
                var drawSucceded = PlayerActionHelper.EnsureDrawPileAndDrawCard(_playerIdx, _characterIdx, out drawnCardIds[i]);
                // Example: asking for 3 cards when the second draw fails logs "Drew 1 / 3" and
                // leaves entries 1 and 2 unfilled.
                if (!drawSucceded) {
                    Debug.LogFormat("{0} was unable to draw cards. Drew {1} / {2}", character.Id, i, _numberOfCards);
                    break;
                }
            }
            // The hand is sorted before the view is queued, so the view gets the final order and
            // hand count.
            character.Hand.Sort();
            ViewSequencer.Instance.EnqueueState(new DrawCardsToHand(gameState.InProgress, _playerIdx, _characterIdx, drawnCardIds, character.Hand.Count));
            End();
        }
    }
}
