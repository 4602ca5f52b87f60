/*
 * Target selection enqueues a range-based selection view state. It passes the constructor's
 * shortest flag (true for shortest, false for longest) together with the fate-cost flag.
 */
namespace MIMELIO.Card
{
	public class OvercomeExtremeRange : ActionSpecial
	{
		public OvercomeExtremeRange(bool shortest)
		{
			this._shortest = shortest;
		}

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Flow.ViewState.SelectActionCardTargetShortestOrLongestRange state = new MIMELIO.Flow.ViewState.SelectActionCardTargetShortestOrLongestRange(playerIdx, deckId, cardId, this._shortest, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		public readonly bool _shortest;
	}
}
