/*
 * Talent with no readiness requirement. It can be played while any obstacle or advantage target
 * remains, and playing it starts the Wizard PI talent state.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class WizardPI : Talent
	{
		public WizardPI()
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
				return gameState.TargetsRemainOfType(TargetType.Obstacle) ||
					gameState.TargetsRemainOfType(TargetType.Advantage);
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseTalentWizardPi();
		}
	}
}
