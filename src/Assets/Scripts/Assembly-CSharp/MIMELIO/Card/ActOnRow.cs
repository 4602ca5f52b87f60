/*
 * Replaces the base single-card selection with a view state that selects a target row.
 */
namespace MIMELIO.Card
{
	public class ActOnRow : ActionSpecial
	{
		public ActOnRow()
		{
			// The parameterless form sets DamageAmount to -1.
			this.DamageAmount = -1;
		}

		public ActOnRow(int damageAmount)
		{
			this.DamageAmount = damageAmount;
		}

		public int DamageAmount { get; private set; }

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Flow.ViewState.SelectActionTargetRow state = new MIMELIO.Flow.ViewState.SelectActionTargetRow(playerIdx, deckId, cardId, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}
	}
}
