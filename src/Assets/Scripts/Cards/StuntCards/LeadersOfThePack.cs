/*
 * Talent for Billy and Georgia. It can be played when a foe remains and the one-damage talent
 * search finds a foe target with the false flag. Both are combined with &=, so the search still
 * runs when no foes remain.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class LeadersOfThePack : Talent
	{
		public LeadersOfThePack()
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
				bool result = true;
				result &= gameState.FoesRemaining > 0;
				Data.TargetState targetState, adjacentTargetState;
				result &= Flow.PlayState.UseOneDamageTalent.FindTargets(TargetType.Foe, false, CharacterId.BillyAndGeorgia, 1, out targetState, out adjacentTargetState);
				return result;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseOneDamageTalent(CharacterId.BillyAndGeorgia,
				false, TargetType.Foe);
		}
	}
}
