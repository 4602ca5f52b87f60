/*
 * Talent with no readiness requirement. It can be played only while available fate is below the
 * total fate, and playing it starts the knight's own talent play state.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class AgnosticKnight : Talent
	{
		public AgnosticKnight()
		{
			// n/a
		}
		
		public bool RequiresReady
		{
			get { return false; }
		}
		
		public bool CanBePlayed
		{
			get
			{
				Data.GameState gameState = Session.Instance.GameState;
				return gameState.AvailableFate < Constants.TotalFate;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseTalentAgnosticKnight();
		}
	}
}
