/*
 * Manual stunt. It can be played when some character's discard pile holds a card accepted by
 * PlayStuntImbuedFire.FilterAttackCardsWithNonInfiniteRange. Its IsValidTarget accepts every
 * target.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class ImbuedFire : Stunt
	{
		public ImbuedFire()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			
			int playerIdx, charIdx;
			// The owner's player index is used only to skip that player's characters when more
			// than one player is in the game. In solo play every discard pile is searched,
			// including the owner's.
			gameState.FindOwnerOfDeck(characterId, out playerIdx, out charIdx);
			
			for (int pi = 0; pi < gameState.Players.Length; pi++)
			{
				//NOTE: The stunt excludes our own cards if playing multiplayer
				if (gameState.NumberOfPlayers > 1 && pi == playerIdx)
				{
					continue;
				}
				
				Data.Player player = gameState.Players[pi];
				for (int ci = 0; ci < player.Characters.Length; ci++)
				{
					Data.Character deck = player.Characters[ci];
					
					if (deck.Discards.Count > 0)
					{
						for (int j = 0; j < deck.Discards.Count; j++)
						{
							Data.PlayerCardId card = deck.Discards[j];
							if (Flow.PlayState.PlayStuntImbuedFire.FilterAttackCardsWithNonInfiniteRange(card))
							{
								return true;
							}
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
			return new Flow.PlayState.PlayStuntImbuedFire(characterId);
		}
		
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			return (true);
		}
	}
}
