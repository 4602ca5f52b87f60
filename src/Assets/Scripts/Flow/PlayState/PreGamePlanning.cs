/*
 * Shows the PlanPreGame view from Start until a FirstTurn message arrives. It then stages the
 * Winter's Wrath setup, closes the view, records the game start in stats, and stages the first
 * turn for the character named in the message. Unlike most play states here, EndGame closes the
 * view and ends regardless of whose turn it is.
 */
using System;
using UnityEngine;

using MIMELIO.Events;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

using MessageCardDeckId = MIMELIO.Data.PlayerCardId;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PreGamePlanning : PlayStateNode
    {
        ViewStateNode _waitState;

        public PreGamePlanning()
        {

        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            _waitState = new PlanPreGame();
            ViewSequencer.Instance.EnqueueState(_waitState);
        }

        public override void EndGame()
        {
            if (_waitState != null)
            {
                _waitState.End();
                _waitState = null;
            }

            End();
        }

        public void HandleMessage(FirstTurn message)
        {
            // Setup is staged before StartTurn so it runs first.
            StageState(new SetupWintersWrath());

            if (_waitState != null)
            {
                _waitState.End();
                _waitState = null;
            }

            var game = Session.Instance.GameState;

            var characterId = game.GetCharacterId(message.Turn.PlayerIdx, message.Turn.CharacterIdx);
            // The message names player and character slots, which are converted to a turn index
            // for StartTurn.
            var turnIdx = game.GetTurnIdxForCharacterId(characterId);

            GameStats.Instance.GameStarting();
            StageState(new StartTurn(turnIdx, false)); //? Stage to update GameState on PlaySequencer queue.

            End();
        }
    }


}
