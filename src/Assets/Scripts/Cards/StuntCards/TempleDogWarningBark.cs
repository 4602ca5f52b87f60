using UnityEngine;


namespace MIMELIO.Card
{
	public class TempleDogWarningBark : Stunt
	{
		public TempleDogWarningBark()
		{
			// n/a
		}
		
		/// <summary>
		/// Playable once any character of the first NumberOfPlayers players has used a stunt, the
		/// caller's own included; characterId does not change the result.
		/// </summary>
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			
			for (int pi = 0; pi < gameState.NumberOfPlayers; pi++)
			{
				for (int ci = 0; ci < gameState.Players[pi].Characters.Length; ci++)
				{
					Data.Character deck = gameState.Players[pi].Characters[ci];
					
					//NOTE: While knowing who's used their stunt is something everyone knows,
					//there's no need to extract this information.
					if (deck.StuntUsed)
					{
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
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.Mouse)
		{
			return new Flow.PlayState.PlayTempleDogWarningBark(characterId);
		}
		
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			return (true);
		}
	}
}
