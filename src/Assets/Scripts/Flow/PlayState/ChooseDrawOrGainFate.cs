/*
 * Offers a character the choice between drawing _cardDraws cards and gaining _fps fate. When the
 * active character cannot draw, the fate is granted without asking. Otherwise the local active
 * player sees an option list and other clients see a wait message. The OptionSelected reply stages
 * either DrawCards for the deck owner or AdjustAvailableFate, closes any wait state and ends the
 * node.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class ChooseDrawOrGainFate : PlayStateNode
    {
        [SerializeField]
        private CharacterId _drawCharacterId;

        [SerializeField]
        private int _drawPlayerIdx;

        [SerializeField]
        private int _drawCharacterIdx;

        [SerializeField]
        private int _cardDraws;

        /// <summary>
        /// This is the fate amount for the second option, and it is also shown in the prompt text.
        /// </summary>
        [SerializeField]
        private int _fps;

        private ViewStateNode _promptOrWaitState;

        public ChooseDrawOrGainFate(CharacterId drawCharacterId, int cardDraws, int fps)
        {
            _drawCharacterId = drawCharacterId;
            _cardDraws = cardDraws;
            _fps = fps;
            // Stores the deck owner's player and character indices, so DrawCards goes to that
            // owner.
            Session.Instance.GameState.FindOwnerOfDeck(drawCharacterId, out _drawPlayerIdx, out _drawCharacterIdx);
        }

        /// <summary>
        /// Whether a character can draw is decided by PlayerActionHelper.CanDrawCards.
        /// </summary>
        public static bool CheckCharactersHasDrawCards(CharacterId characterId)
        {
            return PlayerActionHelper.CanDrawCards(characterId);
        }

        public override void Start()
        {
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = Session.Instance.GameState;

            // The check uses the active character, so with nothing to draw the choice collapses to
            // fate.
            if(CheckCharactersHasDrawCards(gameState.ActiveCharacterId))
            {
                if(session.ActivePlayerIsLocal)
                {
                    ShowOptionPrompt();
                }
                else
                {
                    _promptOrWaitState = new WaitWithMessage("Play-Wait-Pick-Option", _drawCharacterId);
                    ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
                }
            }
            else
            {
                FateSelected();
            }
        }

        public override void EndGame()
        {
            // Only clients where the active player is remote end the node here, closing their wait
            // message first.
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
            // Both counts feed the format strings. With _cardDraws 2 and _fps 1, the prompt
            // receives 2 and 1, the first option 2 and the second option 1.
            ViewSequencer.Instance.EnqueueState(new PromptSelectOptionFromList(_drawCharacterId,
                                                                                LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Draw-Cards-Or-Fate-Title"),
                                                                                string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Draw-Cards-Or-Fate-Prompt"),
                                                                                              _cardDraws, _fps),
                                                                                new List<PromptSelectOptionFromList.OptionSpec>()
                                                                                {
                                                                                    new PromptSelectOptionFromList.OptionSpec()
                                                                                    {
                                                                                        Option = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Option-Draw-Cards"),
                                                                                                               _cardDraws)
                                                                                    },
                                                                                    new PromptSelectOptionFromList.OptionSpec()
                                                                                    {
                                                                                        Option = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Pick-Option-Gain-Fate"), _fps)
                                                                                    }
                                                                                }));
        }

        private void DrawPileSelected()
        {
            PlaySequencer.Instance.StageState(new DrawCards(_drawPlayerIdx, _drawCharacterIdx, _cardDraws));
            if(_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }

            End();
        }

        private void FateSelected()
        {
            PlaySequencer.Instance.StageState(new AdjustAvailableFate(_fps, false));
            if(_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }

            End();
        }

        /// <summary>
        /// Index 0 draws and any other index gains fate, matching the option order in
        /// ShowOptionPrompt.
        /// </summary>
        public void HandleMessage(OptionSelected message)
        {
            if(message.SelectedOptionIdx == 0)
            {
                DrawPileSelected();
            }
            else
            {
                FateSelected();
            }
        }
    }
}
