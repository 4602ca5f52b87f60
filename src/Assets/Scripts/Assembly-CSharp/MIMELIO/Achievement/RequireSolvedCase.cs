/*
 * Earned when the current game's CasesSolved contains the configured Case.
 */
using System;

namespace MIMELIO.Achievement
{
	public class RequireSolvedCase : AchievementCondition
	{
		public int Case;

		public override bool IsEarned()
		{
			return Session.Instance.GameState.CasesSolved.Contains(this.Case);
		}
	}
}
