/*
 * Earned when the current game's FoesDefeated collection contains the configured Foe value.
 */
using System;
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireDefeatedFoe : AchievementCondition
	{
		public int Foe;

		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			return gameState.FoesDefeated.Contains(this.Foe);
		}
	}
}
