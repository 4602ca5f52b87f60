/*
 * Earned once the victory count Achievements stores for BookId is at least NumWins.
 */
namespace MIMELIO.Achievement
{
	public class RequireNumBookWins : AchievementCondition
	{
		public override bool IsEarned()
		{
			int num = Achievements.Instance.BookVictories(this.BookId);
			return num >= this.NumWins;
		}

		public BookId BookId;

		public int NumWins;
	}
}
