// Ends the active character's turn: the game is won early once no foe remains and victory is certain, otherwise the next character in the turn order starts a turn.
using MIMELIO.Data;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class AdvanceTurn : PlayStateNode
	{
		public AdvanceTurn()
		{
		}

		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;

			// The game was ended or the showdown has begun: there are no more turns to hand out.
			if (!gameState.InProgress || gameState.InShowdown)
			{
				End();
				return;
			}

			// Every foe is defeated and more cases are solved than foes remain: won before the showdown.
			if (gameState.FoesRemaining <= 0 && gameState.CheckVictory())
			{
				gameState.EarlyVictoryCheck = true;
				EnqueueState(new EndGameVictory());
				GameStats.Instance.GameEnding();
				gameState.InProgress = false;
				End();
				return;
			}

			int nextTurnIdx = (gameState.TurnIdx + 1) % gameState.TurnOrder.Count;
			StageState(new StartTurn(nextTurnIdx));
			End();
		}
	}
}
