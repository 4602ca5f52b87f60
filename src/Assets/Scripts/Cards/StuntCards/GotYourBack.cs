using UnityEngine;


namespace MIMELIO.Card
{
	public class GotYourBack : Stunt
	{
		public GotYourBack()
		{
			// n/a
		}
		
		/// <summary>
		/// Playable while any character of any player has at least one discard other than the
		/// locked action card.
		/// </summary>
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			for (int pi = 0; pi < gameState.Players.Length; pi++)
			{
				Data.Player player = gameState.Players[pi];
				for (int ci = 0; ci < player.Characters.Length; ci++)
				{
					Data.Character deck = player.Characters[ci];
					
					if (deck.Discards.Count > 0)
					{
						for (int j = 0; j < deck.Discards.Count; j++)
						{
							//NOTE: We were unable to find a scenario in the game
							//where Locked is currently set, but I'm adding this hook
							//for safety.
							if (gameState.LockedActionCardDeckId == deck.Discards[j].DeckId)
							{
								// A discard is skipped only when both its deck and card id match
								// the lock; one other discard is enough.
								if (gameState.LockedActionCardId == deck.Discards[j].CardId)
								{
									continue;
								}
							}
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		public bool IsAutomatic
		{
			get { return false; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.CarlosRamirez)
		{
			return new Flow.PlayState.PlayGotYourBack(characterId);
		}
		
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			return (true);
		}
	}
}
