/*
 * Readied talent for Michael Carpenter. It can be played only while his talent is not already
 * ready, and playing it arms that talent through ArmTalent.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class HolyKnight : Talent
	{
		public HolyKnight()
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
				return !gameState.TalentForCharacterIsReady(CharacterId.MichaelCarpenter);
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.ArmTalent(CharacterId.MichaelCarpenter);
		}
	}
}
