/*
 * Asks the player to pick several targets of one type and applies the configured damage to them.
 * The target count is the base count plus the locked target roll sum read from game state at
 * selection time. That count is passed as both bounds of the selection.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class DamageMultipleTargets : ActionSpecial
	{
		public DamageMultipleTargets()
		{
			// Parameterless defaults are damage -1, one base target, no target dice and the
			// CaseOrFoe target type.
			this._damageAmount = -1;
			this._baseTargets = 1;
			this._targetDice = 0;
			this._targetType = TargetType.CaseOrFoe;
		}

		public DamageMultipleTargets(int damageAmount, TargetType targetType, int baseTargets, int targetDice)
		{
			this._damageAmount = damageAmount;
			this._targetType = targetType;
			this._baseTargets = baseTargets;
			this._targetDice = targetDice;
		}

		public int Damage
		{
			get
			{
				return this._damageAmount;
			}
		}

		public int TargetDice
		{
			get
			{
				return this._targetDice;
			}
		}

		public int BaseTargets
		{
			get
			{
				return this._baseTargets;
			}
		}

		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			GameState gameState = Session.Instance.GameState;
			// Example: with a base of 1 and a locked target roll sum of 2, the player must pick
			// exactly 3 targets.
			int num = this._baseTargets + gameState.LockedActionCardTargetRollSum;
			MIMELIO.Flow.ViewState.SelectActionCardTargets state = new MIMELIO.Flow.ViewState.SelectActionCardTargets(playerIdx, deckId, cardId, this._targetType, this._damageAmount, num, num, ignoreFateCost);
			MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(state);
		}

		private readonly int _damageAmount;

		private readonly int _baseTargets;

		private readonly int _targetDice;

		private readonly TargetType _targetType;
	}
}
