/*
 * Earned when the current game state's EarlyVictoryCheck flag is set.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireBeforeShowdown : AchievementCondition
	{
		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			return gameState.EarlyVictoryCheck;
		}
	}
}
