/*
 * Earned once the win count Achievements stores for CharacterId is at least NumWins.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireNumCharacterWins : AchievementCondition
	{
		public override bool IsEarned()
		{
			int num = Achievements.Instance.CharacterWins(this.CharacterId);
			return num >= this.NumWins;
		}

		public CharacterId CharacterId;

		public int NumWins;
	}
}
