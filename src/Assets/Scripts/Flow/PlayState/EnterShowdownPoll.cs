/*
 * Polls each player on whether to enter the showdown. The poll is started by the active player,
 * whose vote counts as yes. Start resets the response arrays for the players in the game and
 * queues the poll prompt. Each ShowdownPollResponse message records one vote and passes it to the
 * prompt. Once every player has answered, a unanimous yes enqueues BeginShowdown, and any no
 * stages StartTurn for the current turn; the node then ends.
 */
using System;
using UnityEngine;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Core;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class EnterShowdownPoll : PlayStateNode {
        private PromptPollEnterShowdown _promptState;

        /// <summary>
        /// Indexed by player. The arrays are sized for the maximum player count, but only the first
        /// NumberOfPlayers entries are reset and checked.
        /// </summary>
        [SerializeField] private bool[] _responses = new bool[Constants.MaxPlayers];
        [SerializeField] private bool[] _receivedResponse = new bool[Constants.MaxPlayers];

        public EnterShowdownPoll() { }

        public override void Start() {
            this.RegisterHandlers(this);
            var gameState = Session.Instance.GameState;
            for (int i = 0; i < gameState.NumberOfPlayers; i++) {
                _responses[i] = false;
                _receivedResponse[i] = false;
            }
            Debug.LogFormat("Entering the showdown poll, prompted by player {0}", gameState.ActivePlayerIdx);
            // The prompting player is recorded as having answered yes, so only the other players
            // need to respond.
            _responses[gameState.ActivePlayerIdx] = true;
            _receivedResponse[gameState.ActivePlayerIdx] = true;

            // First queue the prompting of the other players, before enqueuing the wait state.
            // Otherwise the wait state can grab the current state, which will hide the other players' prompt state
            _promptState = new PromptPollEnterShowdown();
            ViewSequencer.Instance.EnqueueState(_promptState);
        }

        public override void EndGame() {
            End();
        }

        public void HandleMessage(ShowdownPollResponse message) {
            var session = Session.Instance;
            var gameState = session.GameState;

            // Set the state
            int incomingId = message.PlayerIdx;
            if (incomingId == -1) {
                // A -1 indicates the local player, which is the server
                incomingId = Session.Instance.CurrentLocalPlayerIdx;
            }

            _promptState.ReceivePlayerResponse(incomingId, message.Response);
            // A second response from the same player overwrites that player's earlier vote.
            _responses[incomingId] = message.Response;
            _receivedResponse[incomingId] = true;

            // Check result
            bool haveReceivedFromAll = true;
            bool allAgreed = true;
            // Example: with three players, player 0 (yes from Start), player 1 yes and player 2 no
            // make every response received but not agreed, so StartTurn is staged.
            for (int i = 0; i < gameState.NumberOfPlayers; i++) {
                haveReceivedFromAll &= _receivedResponse[i];
                allAgreed &= _responses[i];
                if (!_receivedResponse[i]) {
                    Debug.LogFormat("Player {0} has not yet responded.", i);
                }
            }

            Debug.LogFormat("Received response from player {0}. Received all = {1}", incomingId, haveReceivedFromAll);

            if (haveReceivedFromAll) {
                if (allAgreed) {
                    var begin = new BeginShowdown();
                    PlaySequencer.Instance.EnqueueState(begin);
                } else {
                    // Need to start next turn
                    PlaySequencer.Instance.StageState(new StartTurn(Session.Instance.GameState.TurnIdx, true));
                }
                End();
            }
        }
    }
}
