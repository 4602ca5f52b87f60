/*
 * Target selection first runs the configured damage through the game state's damage modifiers for
 * the action type that matches the target type. It then enqueues a view state that spreads the
 * resulting hits across targets of that type.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class DivideHitsAmongTargets : ActionSpecial
	{
		public DivideHitsAmongTargets(TargetType targetType, int damage)
		{
			this._damageAmount = damage;
			this._targetType = targetType;
		}

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			MIMELIO.Data.TargetState targetState = null;
			ActionType actionTypeForTarget = MIMELIO.Gameplay.Util.GetActionTypeForTarget(this._targetType);
			int damage = Session.Instance.GameState.ModifyAnyDamage(actionTypeForTarget, this._damageAmount, out targetState);
			// A non-null targetState from ModifyAnyDamage is shown as a detail card. It is
			// enqueued before the distribution state so that it appears first.
			if (targetState != null)
			{
				MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new MIMELIO.Flow.ViewState.ShowDetailCard(targetState, true));
			}
			MIMELIO.Flow.ViewState.DistributeHitsToActionCardTargets state = new MIMELIO.Flow.ViewState.DistributeHitsToActionCardTargets(playerIdx, deckId, cardId, this._targetType, damage, 1, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		private readonly int _damageAmount;

		private readonly TargetType _targetType;
	}
}
