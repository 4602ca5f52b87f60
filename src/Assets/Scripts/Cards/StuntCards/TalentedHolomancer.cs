/*
 * Manual stunt. It can be played when any other character across all players has an unused stunt
 * that the acting character could play. Each candidate's stunt is taken from the static deck data
 * and asked through its own CanBePlayedBy.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class TalentedHolomancer : Stunt
	{
		public TalentedHolomancer()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			
			//NOTE: Characters from both players are eligible due to being
			//considered our own cards, and thus not blocked by Strong Allies.
			for (int pi = 0; pi < gameState.NumberOfPlayers; pi++)
			{
				for (int ci = 0; ci < gameState.Players[pi].Characters.Length; ci++)
				{
					Data.Character deck = gameState.Players[pi].Characters[ci];
					CharacterId id = deck.Id;
					Card.Stunt thiefStunt = Data.StaticData.CharacterDecks[(int)id].Stunt;
					
					// The acting character is skipped, so it never qualifies through its own
					// stunt. The first match is logged and ends the search.
					if (id == characterId) continue;
					if (deck.StuntUsed) continue;
					
					if (thiefStunt.CanBePlayedBy(characterId))
					{
						Debug.LogFormat("Talented Holomancer: Can play {0}'s stunt", id.ToString());
						return true;
					}
				}
			}
			
			return false;
		}
		
		public bool IsAutomatic
		{
			get { return false; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.MollyCarpenter)
		{
			return new Flow.PlayState.PlayTalentedHolomancer(characterId);
		}
		
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			return (true);
		}
	}
}
