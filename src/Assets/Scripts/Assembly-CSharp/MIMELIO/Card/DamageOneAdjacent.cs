/*
 * Target selection enqueues a view state that picks a target and an adjacent target of the
 * configured type. The damage, the fate-cost flag and allowActSelf (stored as _optional) are
 * passed along to it.
 */
namespace MIMELIO.Card
{
	public class DamageOneAdjacent : ActionSpecial
	{
		/// <summary>
		/// Defaults are damage -1, an adjacent Foe, and _optional set to false.
		/// </summary>
		public DamageOneAdjacent()
		{
			this._damage = -1;
			this._adjacentTargetType = TargetType.Foe;
			this._optional = false;
		}

		public DamageOneAdjacent(TargetType targetType, int damageAmount, bool allowActSelf = false)
		{
			this._adjacentTargetType = targetType;
			this._damage = damageAmount;
			this._optional = allowActSelf;
		}

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Flow.ViewState.SelectActionTargetAndAdjacent state = new MIMELIO.Flow.ViewState.SelectActionTargetAndAdjacent(playerIdx, deckId, cardId, this._adjacentTargetType, this._damage, ignoreFateCost, this._optional);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		private readonly int _damage;

		private readonly TargetType _adjacentTargetType;

		private readonly bool _optional;
	}
}
