/*
 * Earned when the current game has exactly NumberOfPlayers players.
 */
namespace MIMELIO.Achievement
{
	public class RequireNumberOfPlayers : AchievementCondition
	{
		public int NumberOfPlayers;

		public override bool IsEarned()
		{
			return Session.Instance.GameState.NumberOfPlayers == this.NumberOfPlayers;
		}
	}
}
