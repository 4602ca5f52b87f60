/*
 * Earned when the session's current book equals the configured BookId.
 */
namespace MIMELIO.Achievement
{
	public class RequireBook : AchievementCondition
	{
		public BookId BookId;

		public override bool IsEarned()
		{
			return Session.Instance.GameState.BookId == this.BookId;
		}
	}
}
