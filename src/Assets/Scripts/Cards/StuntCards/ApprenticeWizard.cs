/*
 * Readied talent for Molly Carpenter. It can be played only while her talent is not already ready,
 * and playing it arms that talent through ArmTalent.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class ApprenticeWizard : Talent
	{
		public ApprenticeWizard()
		{
			// n/a
		}
		
		public bool RequiresReady
		{
			get { return true; }
		}
		
		public bool CanBePlayed
		{
			get
			{
				Data.GameState gameState = Session.Instance.GameState;
				return !gameState.TalentForCharacterIsReady(CharacterId.MollyCarpenter);
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.ArmTalent(CharacterId.MollyCarpenter);
		}
	}
}
