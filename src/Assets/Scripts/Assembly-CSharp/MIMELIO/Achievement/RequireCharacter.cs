/*
 * Earned when any player in the current game has a character with the configured CharacterId;
 * every player's Characters are scanned in order and the scan stops at the first match.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireCharacter : AchievementCondition
	{
		public CharacterId CharacterId;

		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			for (int i = 0; i < gameState.Players.Length; i++)
			{
				Player player = gameState.Players[i];
				for (int j = 0; j < player.Characters.Length; j++)
				{
					Character character = player.Characters[j];
					if (character.Id == this.CharacterId)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
