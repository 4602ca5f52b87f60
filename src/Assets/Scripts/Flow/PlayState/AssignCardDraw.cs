/*
 * Hands out card draws chosen by the active character. In a two-player game where the active side
 * may not pick itself, the draw goes straight to the opponent's character that comes first in the
 * turn order. Otherwise the local active player gets a prompt and other clients show a wait
 * message. The chosen characters come back as a CharactersSelected message, and HandleMessage
 * turns each entry into a staged DrawCards state before ending the node.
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
    public class AssignCardDraw : PlayStateNode
    {
        [SerializeField]
        private int _numberOfCards;

        [SerializeField]
        private bool _includeSelf;

        private ViewStateNode _promptOrWaitState;

        public AssignCardDraw(int numberOfCards, bool includeSelf)
        {
            _numberOfCards = numberOfCards;
            _includeSelf = includeSelf;
        }

        public override void Start()
        {
            // Handlers are registered before any view state is queued, so the prompt's reply has a
            // HandleMessage overload waiting for it.
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = session.GameState;

            // With two players and self excluded there is only one side to pick, so no prompt is
            // shown. For example, if player 1 is active, opponentIdx is 0 and the first turn-order
            // entry owned by player 0 draws all _numberOfCards.
            if(gameState.NumberOfPlayers == 2 && !_includeSelf)
            {
                int opponentIdx = gameState.ActivePlayerIdx == 0 ? 1 : 0;
                for(int i = 0; i < gameState.TurnOrder.Count; i++)
                {
                    if(gameState.TurnOrder[i].PlayerIdx == opponentIdx)
                    {
                        PlaySequencer.Instance.StageState(new DrawCards(gameState.TurnOrder[i].PlayerIdx, gameState.TurnOrder[i].CharacterIdx, _numberOfCards));
                        break;
                    }
                }
                End();
            }
            else if(session.ActivePlayerIsLocal)
            {
                // A single card uses the generic character picker capped at one selection, while
                // larger counts use PromptAssignCardDraw instead.
                if(_numberOfCards == 1)
                {
                    ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.UI,
                                                                                   "Play-Select-Character-Title",
                                                                                   "Play-Pick-Character-Draw-Card",
                                                                                   minSelections: 1,
                                                                                   maxSelections: _numberOfCards,
                                                                                   includeSelf: _includeSelf,
                                                                                   selectPlayers: true,
                                                                                   canCancel: false, filter: null));
                }
                else
                {
                    ViewSequencer.Instance.EnqueueState(new PromptAssignCardDraw(_numberOfCards, _includeSelf, false));
                }
            }
            else
            {
                // Kept so that HandleMessage or EndGame can close the wait message once the remote
                // choice arrives.
                _promptOrWaitState = new WaitWithMessage("Play-Wait-Select-Character", gameState.ActiveCharacterId);
                ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
            }
        }

        public override void EndGame()
        {
            // When the active player is local, EndGame does nothing here.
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
            DistributeCards(message.Characters);
            if(_promptOrWaitState != null)
            {
                _promptOrWaitState.End();
                _promptOrWaitState = null;
            }
        }

        /// <summary>
        /// Each list entry stages one DrawCards for a single card, so a character listed twice
        /// receives two draws. The node ends once all draws are staged.
        /// </summary>
        private void DistributeCards(List<Turn> turns)
        {
            for(int i = 0; i < turns.Count; i++)
            {
                PlaySequencer.Instance.StageState(new DrawCards(turns[i].PlayerIdx, turns[i].CharacterIdx, 1));
            }

            End();
        }
    }
}
