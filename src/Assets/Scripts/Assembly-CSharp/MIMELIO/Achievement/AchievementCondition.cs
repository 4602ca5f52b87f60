/*
 * Base achievement test whose IsEarned reports false unless a subclass overrides it.
 */
namespace MIMELIO.Achievement
{
	public class AchievementCondition
	{
		public virtual bool IsEarned()
		{
			return false;
		}
	}
}
