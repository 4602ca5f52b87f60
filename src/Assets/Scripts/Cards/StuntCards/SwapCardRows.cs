/*
 * Action special that ignores its arguments after use and stages a PlaySwapCardsInColumn state on
 * the play sequencer.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class SwapCardRows : ActionSpecial
	{
		public SwapCardRows()
		{
			// n/a
		}
		
		public override void AfterUse(Data.PlayerCardId actionCard, Data.TargetCard targetCard, TargetRow row, int slot)
		{
			Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.PlaySwapCardsInColumn());
		}
	}
}
