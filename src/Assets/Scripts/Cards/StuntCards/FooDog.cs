using UnityEngine;


namespace MIMELIO.Card
{
	//NOTE: No empty target problem because this can't be used if there's nothing in hand
	public class FooDog : Talent
	{
		public FooDog()
		{
			// n/a
		}
		
		public bool RequiresReady
		{
			get { return false; }
		}
		
		/// <summary>
		/// Returns true on the first non-empty hand found and false only when every hand is empty.
		/// Only the first NumberOfPlayers players are scanned.
		/// </summary>
		public bool CanBePlayed
		{
			get
			{
				Data.GameState gameState = Session.Instance.GameState;
				
				bool result = true;
				
				if (!result) return false;
				
				for (int pi = 0; pi < gameState.NumberOfPlayers; pi++)
				{
					for (int ci = 0; ci < gameState.Players[pi].Characters.Length; ci++)
					{
						Data.Character deck = gameState.Players[pi].Characters[ci];
						if (deck.Hand.Count > 0)
						{
							return true;
						}
					}
				}
				
				return false;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseFooDogTalent();
		}
	}
}
