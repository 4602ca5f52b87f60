/*
 * Target selection is replaced with a view state that picks a target in each row. That state
 * receives the fixed damage amount from the constructor, which DamageAmount also exposes.
 */
namespace MIMELIO.Card
{
	public class DamageEachRow : ActionSpecial
	{
		public DamageEachRow(int damageAmount)
		{
			this._damageAmount = damageAmount;
		}

		public int DamageAmount
		{
			get
			{
				return this._damageAmount;
			}
		}

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Flow.ViewState.SelectActionCardTargetInEachRow state = new MIMELIO.Flow.ViewState.SelectActionCardTargetInEachRow(playerIdx, deckId, cardId, this._damageAmount, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		private int _damageAmount;
	}
}
