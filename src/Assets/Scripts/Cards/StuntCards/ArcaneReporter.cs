/*
 * Talent for Susan Rodriguez. It can be played when the shared one-damage talent search finds a
 * case target with the true flag, and playing it builds that same talent state with matching
 * arguments.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class ArcaneReporter : Talent
	{
		public ArcaneReporter()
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
				result &= Flow.PlayState.UseOneDamageTalent.FindTargets(TargetType.Case, true, CharacterId.SusanRodriguez, 1, out targetState, out adjacentTargetState);
				return result;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseOneDamageTalent(CharacterId.SusanRodriguez,
				true, TargetType.Case);
		}
	}
}
