/*
 * Earned when Character2 belongs to the same player as Character1. The first scan finds a player
 * holding Character1, and the second searches only that player's Characters for Character2. If no
 * player holds Character1, the result is false.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireCharacterPair : AchievementCondition
	{
		public CharacterId Character1;

		public CharacterId Character2;

		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			Player player = null;
			for (int i = 0; i < gameState.Players.Length; i++)
			{
				Player player2 = gameState.Players[i];
				for (int j = 0; j < player2.Characters.Length; j++)
				{
					Character character = player2.Characters[j];
					if (character.Id == this.Character1)
					{
						player = player2;
						// Break leaves only the inner loop, so later players are still scanned and
						// the last player holding Character1 is the one kept.
						break;
					}
				}
			}
			if (player != null)
			{
				for (int k = 0; k < player.Characters.Length; k++)
				{
					Character character2 = player.Characters[k];
					if (character2.Id == this.Character2)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
