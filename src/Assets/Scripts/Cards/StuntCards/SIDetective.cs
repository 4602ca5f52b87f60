/*
 * Talent for Karrin Murphy. It can be played when the one-damage talent search finds a case target
 * with the false flag, and the play state it creates uses the same character, flag and type.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class SIDetective : Talent
	{
		public SIDetective()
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
				bool result = true;
				Data.TargetState targetState, adjacentTargetState;
				result &= Flow.PlayState.UseOneDamageTalent.FindTargets(TargetType.Case, false, CharacterId.KarrinMurphy, 1, out targetState, out adjacentTargetState);
				return result;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseOneDamageTalent(CharacterId.KarrinMurphy,
				false, TargetType.Case);
		}
	}
}
