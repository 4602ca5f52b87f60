/*
 * After use, enqueues an AssignDrawFromDiscard play state that carries the card count and the
 * canTargetSelf flag.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class GiveDiscardDraw : ActionSpecial
	{
		public GiveDiscardDraw()
		{
			// Defaults are one card, with canTargetSelf set to false.
			this._numberOfCards = 1;
			this._canTargetSelf = false;
		}

		public GiveDiscardDraw(int numberOfCards, bool canTargetSelf)
		{
			this._numberOfCards = numberOfCards;
			this._canTargetSelf = canTargetSelf;
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			MIMELIO.Flow.PlayState.AssignDrawFromDiscard state = new MIMELIO.Flow.PlayState.AssignDrawFromDiscard(this._canTargetSelf, this._numberOfCards);
			MIMELIO.Flow.PlaySequencer.Instance.EnqueueState(state);
		}

		private readonly int _numberOfCards;

		private readonly bool _canTargetSelf;
	}
}
