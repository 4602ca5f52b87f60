/*
 * Earned when the current book equals any entry in Books; an empty Books array never matches.
 */
namespace MIMELIO.Achievement
{
	public class RequireBookInSet : AchievementCondition
	{
		public BookId[] Books;

		public override bool IsEarned()
		{
			for (int i = 0; i < this.Books.Length; i++)
			{
				if (this.Books[i] == Session.Instance.GameState.BookId)
				{
					return true;
				}
			}
			return false;
		}
	}
}
