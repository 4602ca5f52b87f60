/*
 * A NumFoes of -1 requires that no foes remain; any other value compares the defeated-foe count
 * against NumFoes.
 */
namespace MIMELIO.Achievement
{
	public class RequireDefeatAtLeastFoes : AchievementCondition
	{
		public int NumFoes;

		public override bool IsEarned()
		{
			if (this.NumFoes == -1)
			{
				return Session.Instance.GameState.FoesRemaining == 0;
			}
			return Session.Instance.GameState.FoesDefeated.Count >= this.NumFoes;
		}
	}
}
