/*
 * Moves one card from a character's discard pile back into hand, and decides who picks it
 * according to the game type. Start resolves the character through the turn order to player and
 * character indexes and ignores the locked action card. It ends early when no card is eligible,
 * and draws directly when exactly one is. Otherwise it queues a pick prompt for a local drawer,
 * for solitaire, or for hotseat after showing a turn change; network games instead queue a waiting
 * message that names the drawer. A CardsSelected message then moves the chosen cards and closes
 * the prompt or wait view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class DrawFromDiscardToHand : PlayStateNode {
        [SerializeField]
        private CharacterId _characterId;
        
        private ViewStateNode _promptOrWaitState;
 
        public DrawFromDiscardToHand(CharacterId characterId) {
            _characterId = characterId;
        }

        public override void Start() {
            this.RegisterHandlers(this);
            var session = Session.Instance;
            var gameState = session.GameState;
            // The id is mapped to its turn index and back. The id read from that turn slot is the
            // one used for ownership and for the discard pile below.
            var currentlyDrawingsTurnIdx = gameState.GetTurnIdxForCharacterId(_characterId);
            var currentlyDrawingsCharacterId = gameState.GetCharacterIdForTurnIdx(currentlyDrawingsTurnIdx);
            gameState.FindOwnerOfDeck(currentlyDrawingsCharacterId, out var currentlyDrawingsPlayerIdx, out var currentlyDrawingsCharacterIdx);
            // The draw is local only when both the player index and the character index match the
            // session's current local ones.
            var isLocalPlayersDraw = session.CurrentLocalPlayerIdx == currentlyDrawingsPlayerIdx && session.CurrentLocalCharacterIdx == currentlyDrawingsCharacterIdx;

            var currentlyDrawingsCharacter = gameState.GetCharacterForId(currentlyDrawingsCharacterId);
            // Example: a pile holding only the locked action card is treated as empty, and the
            // node ends.
            if (currentlyDrawingsCharacter.Discards.Count == 0 || (currentlyDrawingsCharacter.Discards.Count == 1 && currentlyDrawingsCharacter.Discards[0].DeckId == gameState.LockedActionCardDeckId && currentlyDrawingsCharacter.Discards[0].CardId == gameState.LockedActionCardId)) { 
                Debug.LogFormat("Character {0} ({1}) has no cards in their discard pile.", currentlyDrawingsCharacter.Id, _characterId);
                End();
                return;
            }

            // Count the number of eligible cards to draw, excluding the locked action card
            var validCards = 0;
            var playerCards = new List<PlayerCardId>(currentlyDrawingsCharacter.Discards.Count);
            for(int i = 0; i < currentlyDrawingsCharacter.Discards.Count; i++){
                // A card is skipped only when both its deck and its card id match the locked card.
                // The same card id from another deck still counts.
                if(currentlyDrawingsCharacter.Discards[i].DeckId == gameState.LockedActionCardDeckId) {
                    if(currentlyDrawingsCharacter.Discards[i].CardId == gameState.LockedActionCardId){
                        continue; // skip the locked action card
                    }
                }
                validCards = validCards + 1;
                playerCards.Add(currentlyDrawingsCharacter.Discards[i]);
            }

            if(validCards == 1){
                // When there is only 1 card, no need to prompt, just draw the card
                PlayerActionHelper.DrawFromDiscardsToHand(_characterId, playerCards);
                End();
                return;
            }
               

            if(isLocalPlayersDraw) {
                _promptOrWaitState = new PromptDrawFromDiscardToHand(currentlyDrawingsPlayerIdx, currentlyDrawingsCharacterIdx, 1);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            } else {
                switch(session.GameState.GameType) {
                // In solitaire, the local user also picks for a character that is not the current
                // local one.
                case GameType.Solitaire:
                    Debug.LogFormat("Draw to other solitaire character.");
                    _promptOrWaitState = new PromptDrawFromDiscardToHand(currentlyDrawingsPlayerIdx, currentlyDrawingsCharacterIdx, 1);
                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                    break;
                case GameType.Hotseat:
                    Debug.LogFormat("Hotseat - draw does not go to local character.");
                    // The turn is shown passing to the drawer first, so the pick prompt appears as
                    // that player's turn.
                    ViewSequencer.Instance.EnqueueState(new ShowTurnChange(currentlyDrawingsPlayerIdx, currentlyDrawingsCharacterIdx, false));
                    ViewSequencer.Instance.EnqueueState(new Delay(0.01f)); // needed in hotseat because the turn change happens very fast
                    _promptOrWaitState = new PromptDrawFromDiscardToHand(currentlyDrawingsPlayerIdx, currentlyDrawingsCharacterIdx, 1);
                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                    // Avoid for a frame folicking back to the next player turn, ugly
                    if(!(PlaySequencer.Instance.PeekState() is AdvanceTurn)) {
                        // Returns the display to the local player after the pick, unless the next
                        // play state is AdvanceTurn.
                        ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
                    }
                    break;
                case GameType.Lan:
                case GameType.Direct:
                case GameType.Online:
                    Debug.LogFormat("Draw does not go to local character.");
                    var characterId = gameState.GetCharacterId(currentlyDrawingsPlayerIdx, currentlyDrawingsCharacterIdx);
                    // The character id, cast to int, indexes the static deck table directly.
                    var deck = StaticData.CharacterDecks[(int)characterId];
                    var stringKey = deck.StringKey;
                    var nickname = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Nickname");
                    // The message key is chosen by the deck's gender, and the drawer's localized
                    // nickname fills the message.
                    _promptOrWaitState = new WaitWithMessage("Play-Wait-Draw-Discard-" + deck.Gender.ToString(), new string[] { nickname });
                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                    break;
                }
            }
        }

        public override void EndGame() {
            // Only the side waiting on a remote active player closes its view and ends here.
            if (!Session.Instance.ActivePlayerIsLocal) {
                if (_promptOrWaitState != null) {
                    _promptOrWaitState.End();
                    _promptOrWaitState = null;
                }
                End();
            }
        }
        public void HandleMessage(CardsSelected message) {
            // An empty selection moves no card, but it still closes the view and ends the node.
            if (message.Cards.Count > 0) {
                PlayerActionHelper.DrawFromDiscardsToHand(_characterId, message.Cards);
                if (_promptOrWaitState != null) {
                    _promptOrWaitState.End();
                }
            } else if (_promptOrWaitState != null) {
                _promptOrWaitState.End();
            }
            End();
        }
    }
}
