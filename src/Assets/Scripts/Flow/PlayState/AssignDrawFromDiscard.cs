/*
 * Lets the active character choose a character who then takes cards from their own discard pile
 * into hand. The local active player picks only from characters that pass
 * FilterCharactersWithDiscards. The CharactersSelected reply fixes the drawing character in
 * _drawTurn and opens the discard prompt on the client that shows that character's choice, or a
 * wait message on the others. The CardsSelected reply moves the chosen cards with
 * PlayerActionHelper and ends the node, and an empty character selection ends it at once.
 * _promptOrWaitState holds whichever view state must be closed when a reply arrives.
 */
using System;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class AssignDrawFromDiscard : PlayStateNode
    {
        [SerializeField]
        private int _numberOfCards;

        [SerializeField]
        private bool _canTargetSelf;

        /// <summary>
        /// Serialized so the chosen drawer is kept between the character reply and the later card
        /// reply.
        /// </summary>
        [SerializeField]
        private Turn _drawTurn;

        private ViewStateNode _promptOrWaitState;

        public AssignDrawFromDiscard(bool canTargetSelf, int numberOfCards)
        {
            _numberOfCards = numberOfCards;
            _canTargetSelf = canTargetSelf;
        }

        /// <summary>
        /// This is the filter for the character picker. A character is offered only if at least one
        /// of its discards is not the locked action card. With self-targeting off, the character
        /// whose deck belongs to the current local player and character index is refused before the
        /// pile is checked. For example, a discard pile holding only the locked card yields false.
        /// </summary>
        public bool FilterCharactersWithDiscards(CharacterId characterId)
        {
            var gameState = Session.Instance.GameState;

            if(!_canTargetSelf)
            {
                int ownerPlayerIdx;
                int ownerTurnIdx;
                gameState.FindOwnerOfDeck(characterId, out ownerPlayerIdx, out ownerTurnIdx);
                if(ownerPlayerIdx == Session.Instance.CurrentLocalPlayerIdx
                   && ownerTurnIdx == Session.Instance.CurrentLocalCharacterIdx)
                {
                    return false;
                }
            }

            var character = gameState.GetCharacterForId(characterId);
            for(int i = 0; i < character.Discards.Count; i++)
            {
                // The locked action card is skipped, so it never counts toward a pile having
                // something to draw.
                if(Session.Instance.GameState.LockedActionCardDeckId == character.Discards[i].DeckId
                   && Session.Instance.GameState.LockedActionCardId == character.Discards[i].CardId)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        public override void Start()
        {
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = Session.Instance.GameState;

            // Only the local active player queues the picker, and other clients wait for the
            // CharactersSelected message.
            if(session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.UI,
                                                                               "Play-Select-Character-Title",
                                                                               "Play-Pick-Character-Draw-From-Discard",
                                                                               1,
                                                                               true,
                                                                               true,
                                                                               true,
                                                                               FilterCharactersWithDiscards));
            }
        }

        public override void EndGame()
        {
            if(!Session.Instance.ActivePlayerIsLocal)
            {
                if(_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                    _promptOrWaitState = null;
                }

                End();
            }
        }

        public void HandleMessage(CharactersSelected message)
        {
            Session session = Session.Instance;
            GameState gameState = session.GameState;

            // An empty selection means nobody draws, so the node ends without any prompt.
            if(message.Characters.Count > 0)
            {
                _drawTurn = message.Characters[0];
                // Compares the picked turn with the local player and character index to decide
                // whether this client shows the card prompt directly.
                bool local = session.CurrentLocalPlayerIdx == _drawTurn.PlayerIdx && session.CurrentLocalCharacterIdx == _drawTurn.CharacterIdx;
                if(local)
                {
                    _promptOrWaitState = new PromptDrawFromDiscardToHand(_drawTurn.PlayerIdx, _drawTurn.CharacterIdx, maxCardsToPick: _numberOfCards);
                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                }
                else
                {
                    switch(session.GameState.GameType)
                    {
                        // In solitaire the one person at the device picks the cards even when the
                        // drawer is not the current local character.
                        case GameType.Solitaire:
                        {
                            _promptOrWaitState = new PromptDrawFromDiscardToHand(_drawTurn.PlayerIdx, _drawTurn.CharacterIdx, maxCardsToPick: _numberOfCards);
                            ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                            break;
                        }
                        // In hotseat the device changes hands. It shows a turn-change screen for
                        // the drawer, a short delay and then the card prompt. It switches back to
                        // the current local character unless PeekState reports AdvanceTurn as the
                        // next play state.
                        case GameType.Hotseat:
                        {
                            Debug.LogFormat("Hotseat - draw does not go to local character.");
                            ViewSequencer.Instance.EnqueueState(new ShowTurnChange(_drawTurn.PlayerIdx, _drawTurn.CharacterIdx, false));
                            ViewSequencer.Instance.EnqueueState(new Delay(0.01f));
                            _promptOrWaitState = new PromptDrawFromDiscardToHand(_drawTurn.PlayerIdx, _drawTurn.CharacterIdx, maxCardsToPick: _numberOfCards);
                            ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                            if(!(PlaySequencer.Instance.PeekState() is AdvanceTurn))
                            {
                                ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
                            }
                            break;
                        }
                        // Networked games only show a wait message here, and the card choice
                        // arrives from elsewhere as CardsSelected.
                        case GameType.Lan:
                        case GameType.Direct:
                        case GameType.Online:
                        {
                            Debug.LogFormat("Draw does not go to local character.");
                            CharacterId id = gameState.GetCharacterId(_drawTurn.PlayerIdx, _drawTurn.CharacterIdx);
                            CharacterDeck deck = StaticData.CharacterDecks[(int)id];
                            string deckKey = deck.StringKey;
                            string characterNickname = LocalizationManager.GetString(StringDomain.CharDeck, deckKey + "-Nickname");
                            // The message key gets the deck's Gender appended. The drawer's
                            // nickname, looked up as the deck's StringKey plus "-Nickname", fills
                            // the message.
                            _promptOrWaitState = new WaitWithMessage("Play-Wait-Draw-Discard-" + deck.Gender.ToString(), characterNickname);
                            ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                            break;
                        }
                    }
                }
            }
            else
            {
                End();
            }
        }

        /// <summary>
        /// Cards are moved only when some were chosen. The prompt or wait state is ended in both
        /// branches, and the node ends either way.
        /// </summary>
        public void HandleMessage(CardsSelected message)
        {
            if(message.Cards.Count > 0)
            {
                PlayerActionHelper.DrawFromDiscardsToHand(_drawTurn, message.Cards);

                if(_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                }
            }
            else
            {
                if(_promptOrWaitState != null)
                {
                    _promptOrWaitState.End();
                }
            }

            End();
        }
    }
}
