/*
 * Begins the turn at a given TurnOrder index. It records that turn, player and character as
 * active, clears the locked card and, in local games, moves the session's local seat to that turn.
 * It then stages PlayerTurn and queues the turn-change view, preceded by a one-second delay unless
 * this is the first turn of the game.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class StartTurn : PlayStateNode
	{
		[SerializeField]
		private int _turnIdx;

		[SerializeField]
		private bool _skipTurnChangeIndicator;

		public StartTurn(int turnIdx, bool skipTurnChangeIndicator = false)
		{
			_turnIdx = turnIdx;
			_skipTurnChangeIndicator = skipTurnChangeIndicator;
		}

		public override void Start()
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;
			Turn turn = gameState.TurnOrder[_turnIdx];

			// setup is true when InProgress was still false, i.e. the first StartTurn of a game,
			// which skips the delay below.
			bool setup = !gameState.InProgress;
			gameState.InProgress = true;

			gameState.TurnIdx = _turnIdx;
			gameState.ActivePlayerIdx = turn.PlayerIdx;
			gameState.ActiveCharacterIdx = turn.CharacterIdx;
			gameState.ClearLockedCard();

			// In local games the session's current local player and character follow the active
			// turn.
			if(gameState.IsLocalGame)
			{
				session.CurrentLocalPlayerIdx = turn.PlayerIdx;
				session.CurrentLocalCharacterIdx = turn.CharacterIdx;
			}

			PlaySequencer.Instance.StageState(new PlayerTurn(turn.PlayerIdx));

			if(!setup)
			{
				ViewSequencer.Instance.EnqueueState(new Delay(1.0f));
			}
			ViewSequencer.Instance.EnqueueState(new ShowTurnChange(turn.PlayerIdx, turn.CharacterIdx, _skipTurnChangeIndicator));

			// The IsMollyUsingStunt flag is reset at the start of every turn.
			gameState.IsMollyUsingStunt = false;

			End();
		}
	}
}
