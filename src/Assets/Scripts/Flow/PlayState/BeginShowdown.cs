/*
 * Starts the showdown phase. It marks the game state as in showdown, queues the SetupShowdown view
 * and settles which character leads. In a networked game the player at HarryPlayer chooses the
 * lead through a character picker while the others see a wait message. That choice arrives as
 * CharactersSelected and makes the chosen character the active one. Local games take the current
 * local character as lead without a prompt. Either way, RunShowdown queues the RunShowdown state
 * and ends this node.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
    [System.Serializable]
    public class BeginShowdown : PlayStateNode
    {
        /// <summary>
        /// This is non-null only on clients waiting for the lead choice, and EndGame uses it to
        /// tell whether this client was waiting.
        /// </summary>
        private ViewStateNode _waitState;

        public BeginShowdown()
        {
        }

        public override void Start()
        {
            this.RegisterHandlers();

            var session = Session.Instance;
            var gameState = session.GameState;
            gameState.InShowdown = true;

            ViewSequencer.Instance.EnqueueState(new SetupShowdown());

            if(gameState.IsNetworkGame)
            {
                if(session.CurrentLocalPlayerIdx == gameState.HarryPlayer)
                {
                    ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.UI,
                                                                                   "Showdown-Lead-Title",
                                                                                   "Showdown-Lead-Instructions",
                                                                                   1,
                                                                                   true,
                                                                                   true,
                                                                                   false,
                                                                                   FilterAllCharacters));
                }
                else
                {
                    _waitState = new WaitWithMessage(LocalizationManager.GetString(StringDomain.UI, "Showdown-Lead-Wait"));
                    ViewSequencer.Instance.EnqueueState(_waitState);
                }
            }
            else
            {
                gameState.ShowdownLead = Session.Instance.CurrentLocalCharacterId;
                RunShowdown();
            }
        }

        public override void EndGame()
        {
            // Only a client still showing the wait message ends the node here.
            if(_waitState != null)
            {
                _waitState.End();
                _waitState = null;
                End();
            }
        }

        public bool FilterAllCharacters(CharacterId characterId)
        {
            return true;
        }

        public void HandleMessage(CharactersSelected message)
        {
            if(_waitState != null)
            {
                _waitState.End();
                _waitState = null;
            }

            // Only the first selected character is used, so the list must hold at least one entry.
            Turn turn = message.Characters[0];
            GameState gameState = Session.Instance.GameState;
            gameState.ShowdownLead = gameState.GetCharacterId(turn.PlayerIdx, turn.CharacterIdx);
            CharacterId characterId = gameState.GetCharacterId(turn.PlayerIdx, turn.CharacterIdx);
            int turnIdx = gameState.GetTurnIdxForCharacterId(characterId);
            // The turn index, active player and active character all move to the lead so the
            // showdown starts from that character, and any locked card is cleared.
            gameState.TurnIdx = turnIdx;
            gameState.ActivePlayerIdx = turn.PlayerIdx;
            gameState.ActiveCharacterIdx = turn.CharacterIdx;
            gameState.ClearLockedCard();
            // In local games the device also switches its current player and character to the
            // lead.
            if(gameState.IsLocalGame)
            {
                Session.Instance.CurrentLocalPlayerIdx = turn.PlayerIdx;
                Session.Instance.CurrentLocalCharacterIdx = turn.CharacterIdx;
            }

            RunShowdown();
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool RunShowdown()
        {
            EnqueueState(new RunShowdown());
            End();

            return true;
        }
    }
}
