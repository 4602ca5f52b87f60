/*
 * Manual stunt for Susan Rodriguez that any character can play at any time; it starts its own play
 * state.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class TimelyAssist : Stunt
	{
		public TimelyAssist()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			return (true);
		}
		
		public bool IsAutomatic
		{
			get { return false; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.SusanRodriguez)
		{
			return new Flow.PlayState.PlayTimelyAssist(characterId);
		}
	}
}
