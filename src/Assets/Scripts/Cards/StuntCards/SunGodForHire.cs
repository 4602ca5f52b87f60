/*
 * Talent for Ra. It returns false at once when no foes remain. Otherwise it can be played when the
 * add-damage talent search finds foe targets with arguments 2 and 1, the same values the created
 * play state receives.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class SunGodForHire : Talent
	{
		public SunGodForHire()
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
				if (!result) return false;
				
				System.Collections.Generic.List<Data.TargetState> validTargets;
				result &= Flow.PlayState.UseAddDamageTalent.FindTargets(TargetType.Foe, CharacterId.Ra, 2, 1, out validTargets);
				return result;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseAddDamageTalent(CharacterId.Ra, TargetType.Foe, 2, 1);
		}
	}
}
