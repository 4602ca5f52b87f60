/*
 * Earned only when the current game's TableTalkMode is None.
 */
namespace MIMELIO.Achievement
{
	public class RequireNoTabletalk : AchievementCondition
	{
		public int Foe;

		public override bool IsEarned()
		{
			return Session.Instance.GameState.TableTalkMode == TableTalkMode.None;
		}
	}
}
