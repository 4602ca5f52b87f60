/*
 * Automatic stunt for Thomas Raith. It can be played exactly when PlayerActionHelper says the
 * acting character can draw cards.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class InnerDemon : Stunt
	{
		public InnerDemon()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			return Gameplay.PlayerActionHelper.CanDrawCards(characterId);
		}
		
		public bool IsAutomatic
		{
			get { return true; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.ThomasRaith)
		{
			return new Flow.PlayState.PlayInnerDemon(characterId);
		}
	}
}
