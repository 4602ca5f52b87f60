/*
 * Lets a character take one card either from the draw pile or from its discard pile. Start checks
 * which piles hold usable cards, and with only one choice it acts directly. With both, the option
 * list appears on the client that owns the drawer, or on the shared device in solitaire and
 * hotseat, while other networked clients show a wait message. Option 0 stages a one-card
 * DrawCards, and option 1 opens a discard prompt whose CardsSelected reply moves the card to hand.
 * The serialized flags record which prompt is pending so Restart can show it again.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class ChooseDrawFromDeckOrDiscard : PlayStateNode
    {
        [SerializeField]
        private CharacterId _drawCharacterId;

        [SerializeField]
        private int _drawPlayerIdx;

        [SerializeField]
        private int _drawCharacterIdx;

        /// <summary>
        /// False when another networked client makes the choice, and DiscardSelected then shows no
        /// card prompt on this client.
        /// </summary>
        [SerializeField]
        private bool _selectionIsLocal;

        /// <summary>
        /// Set once the option list is shown, and Restart reopens that list while it is true.
        /// </summary>
        [SerializeField]
        private bool _waitingForOption;

        /// <summary>
        /// Set when the discard branch is taken, and Restart reopens the card prompt when no option
        /// is pending.
        /// </summary>
        [SerializeField]
        private bool _waitingForCards;

        private ViewStateNode _promptOrWaitState;

        /// <summary>
        /// Resolves the deck owner through the turn index. The turn holding drawCharacterId gives a
        /// character id, and FindOwnerOfDeck turns that id into the player and character indices
        /// used for draws and for the local check.
        /// </summary>
        public ChooseDrawFromDeckOrDiscard(CharacterId drawCharacterId)
        {
            _drawCharacterId = drawCharacterId;
            var gameState = Session.Instance.GameState;
            int turnIdx = gameState.GetTurnIdxForCharacterId(_drawCharacterId);
            CharacterId ownerCharacterId = gameState.GetCharacterIdForTurnIdx(turnIdx);
            gameState.FindOwnerOfDeck(ownerCharacterId, out _drawPlayerIdx, out _drawCharacterIdx);
        }

        /// <summary>
        /// Reports both piles through out parameters and returns true if either one has a card. The
        /// locked action card is not counted as a discard, so a discard pile holding only that card
        /// leaves hasDiscards false.
        /// </summary>
        public static bool CheckCharactersHasDiscardOrDeckCards(CharacterId characterId, out bool hasDiscards, out bool hasDrawCards)
        {
            GameState gameState = Session.Instance.GameState;
            Character character = gameState.GetCharacterForId(characterId);

            hasDiscards = false;
            hasDrawCards = character.DrawPile.Count > 0;

            for(int i = 0; i < character.Discards.Count; i++)
            {
                if(Session.Instance.GameState.LockedActionCardDeckId == character.Discards[i].DeckId
                   && Session.Instance.GameState.LockedActionCardId == character.Discards[i].CardId)
                {
                    continue;
                }

                hasDiscards = true;
                break;
            }

            return hasDiscards || hasDrawCards;
        }

        public override void Start()
        {
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = Session.Instance.GameState;

            bool hasDiscards = false;
            bool hasDraws = false;
            // The piles checked here are those of the active character.
            if(CheckCharactersHasDiscardOrDeckCards(gameState.ActiveCharacterId, out hasDiscards, out hasDraws))
            {
                // With only one usable pile there is no question to ask. Draws without usable
                // discards go straight to a one-card draw, and the reverse stages
                // DrawFromDiscardToHand and ends.
                if(hasDraws && !hasDiscards)
                {
                    DrawPileSelected();
                }
                else if(hasDiscards && !hasDraws)
                {
                    PlaySequencer.Instance.StageState(new DrawFromDiscardToHand(_drawCharacterId));
                    End();
                }
                else
                {
                    bool local = session.CurrentLocalPlayerIdx == _drawPlayerIdx && session.CurrentLocalCharacterIdx == _drawCharacterIdx;
                    if(local)
                    {
                        ShowOptionPrompt();
                    }
                    else
                    {
                        switch(session.GameState.GameType)
                        {
                            case GameType.Solitaire:
                            {
                                ShowOptionPrompt();
                                break;
                            }
                            // Hotseat shows the drawer's turn change and the option list, then a
                            // one-second delay. It then switches back to the current local
                            // character unless the next play state is AdvanceTurn.
                            case GameType.Hotseat:
                            {
                                Debug.LogFormat("Hotseat - draw does not go to local character.");
                                ViewSequencer.Instance.EnqueueState(new ShowTurnChange(_drawPlayerIdx, _drawCharacterIdx, false));
                                ViewSequencer.Instance.EnqueueState(new Delay(0.01f));
                                ShowOptionPrompt();
                                ViewSequencer.Instance.EnqueueState(new Delay(1f));
                                if(!(PlaySequencer.Instance.PeekState() is AdvanceTurn))
                                {
                                    ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
                                }
                                break;
                            }
                            case GameType.Lan:
                            case GameType.Direct:
                            case GameType.Online:
                            {
                                Debug.LogFormat("Draw does not go to local character.");
                                // Another client shows the prompts, so this one only waits, and
                                // the choices come back as OptionSelected and CardsSelected.
                                _selectionIsLocal = false;
                                _promptOrWaitState = new WaitWithMessage("Play-Wait-Pick-Option", _drawCharacterId);
                                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                End();
            }
        }

        protected override void Restart()
        {
            // The option prompt takes priority, so if both flags are set the option list is shown
            // again.
            if(_waitingForOption)
            {
                ShowOptionPrompt();
            }
            else if(_waitingForCards)
            {
                DiscardSelected();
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

        private void ShowOptionPrompt()
        {
            _waitingForOption = true;
            _selectionIsLocal = true;
            ViewSequencer.Instance.EnqueueState(new PromptSelectOptionFromList(_drawCharacterId,
                                                                                LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Draw-Discard-Or-DrawPile-Title"),
                                                                                LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Draw-Discard-Or-DrawPile-Prompt"),
                                                                                new List<PromptSelectOptionFromList.OptionSpec>()
                                                                                {
                                                                                    new PromptSelectOptionFromList.OptionSpec()
                                                                                    {
                                                                                        Option = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Option-Draw-Card")
                                                                                    },
                                                                                    new PromptSelectOptionFromList.OptionSpec()
                                                                                    {
                                                                                        Option = LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Option-Draw-From-Discard")
                                                                                    }
                                                                                }));
        }

        private void DrawPileSelected()
        {
            PlaySequencer.Instance.StageState(new DrawCards(_drawPlayerIdx, _drawCharacterIdx, 1));
            if(_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }

            End();
        }

        /// <summary>
        /// Only the choosing client changes its view to the card prompt. The new prompt is staged
        /// before the old view state is ended.
        /// </summary>
        private void DiscardSelected()
        {
            _waitingForCards = true;

            if(_selectionIsLocal)
            {
                var oldState = _promptOrWaitState;
                _promptOrWaitState = new PromptDrawFromDiscardToHand(_drawPlayerIdx, _drawCharacterIdx, maxCardsToPick: 1);
                ViewSequencer.Instance.StageState(_promptOrWaitState);
                if(oldState != null)
                {
                    oldState.End();
                }
            }
        }

        /// <summary>
        /// Index 0 is the draw-pile option and any other index is the discard option, matching the
        /// order of the list built in ShowOptionPrompt.
        /// </summary>
        public void HandleMessage(OptionSelected message)
        {
            if(message.SelectedOptionIdx == 0)
            {
                DrawPileSelected();
            }
            else
            {
                DiscardSelected();
            }
        }

        /// <summary>
        /// An empty selection draws nothing but still ends the prompt and the node.
        /// </summary>
        public void HandleMessage(CardsSelected message)
        {
            if(message.Cards.Count > 0)
            {
                PlayerActionHelper.DrawFromDiscardsToHand(_drawCharacterId, message.Cards);
            }

            if(_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
            }

            End();
        }
    }
}
