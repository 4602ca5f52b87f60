/*
 * Removes a card from a hero's hand display. Start finds which player and character own the deck
 * for _actorId and compares them with the main hero button. For the local hand, the card animates
 * out and the state ends when the animation finishes. For an ally, only the button counter is set
 * to the remaining card count, and the state ends at once.
 */
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.Sound;
using UnityEngine;

namespace MIMELIO.Flow.ViewState {
    public class RemoveCardFromHand : ViewStateNode {

        private readonly CharacterId _actorId;
        private readonly CharacterId _deckId;
        private readonly int _cardId;
        /// <summary>
        /// Card count shown on an ally's button; it is not used for the local hand.
        /// </summary>
        private readonly int _remainingCardCount;

        public RemoveCardFromHand(CharacterId actorId, CharacterId deckId, int cardId, int remainingCardCount) {
            _actorId            = actorId;
            _deckId             = deckId;
            _cardId             = cardId;
            _remainingCardCount = remainingCardCount;
        }

        public override void Start() {
            var button = FindMainButton();

            Session.Instance.GameState.FindOwnerOfDeck(_actorId, out var playerIdx, out var characterIdx);
            bool isMine = button.PlayerIdx == playerIdx && button.CharacterIdx == characterIdx;
            if (isMine)
                DiscardFromMain();
            else
                DiscardFromAlly(playerIdx, characterIdx);
        }

        private void DiscardFromMain() {
            var handView = Table.Instance.HandView;
            // End is the coroutine's completion callback, so the state lasts until the removal
            // animation is done; the sound starts right away.
            handView.StartCoroutine(handView.RemoveCard(_deckId, _cardId, () => End()));

            SoundLibrary.Instance.PlayFxSound(FxSound.DiscardCard);
        }

        private void DiscardFromAlly(int playerIdx, int characterIdx) {
            var button = HeroButton.FindAllyButton(playerIdx, characterIdx);
            if (button != null)
                button.CounterValue = _remainingCardCount;
            else
                Debug.LogErrorFormat("Failed to find ally button for player {0} character {1}", playerIdx, characterIdx);

            SoundLibrary.Instance.PlayFxSound(FxSound.DiscardCard);

            End();
        }

    }

}
