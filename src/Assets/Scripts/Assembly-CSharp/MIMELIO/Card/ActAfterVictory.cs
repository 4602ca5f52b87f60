/*
 * After use, stages an ActAfter play state from the constructor values only when the targeted card
 * is no longer in play. CardStillPresent checks the target's row and slot for a non-null, active
 * state that holds the same card id.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class ActAfterVictory : ActionSpecial
	{
		public ActAfterVictory(CharacterId characterId, SpecialAction action, int amount, int dice)
		{
			this._characterId = characterId;
			this._action = action;
			this._amount = amount;
			this._dice = dice;
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			// If the same active card is still in the slot, nothing is staged. An empty slot, an
			// inactive state or a different card lets the staging go ahead.
			if (this.CardStillPresent(targetCard, row, slot))
			{
				return;
			}
			MIMELIO.Flow.PlayState.ActAfter state = new MIMELIO.Flow.PlayState.ActAfter(this._characterId, this._action, this._amount, this._dice);
			MIMELIO.Flow.PlaySequencer.Instance.StageState(state);
		}

		private bool CardStillPresent(MIMELIO.Data.TargetCard card, TargetRow row, int slot)
		{
			GameState gameState = Session.Instance.GameState;
			TargetState targetState = gameState.GetTargetState(row, slot);
			return targetState != null && !targetState.Inactive && card.Id == targetState.CardId;
		}

		private readonly CharacterId _characterId;

		private readonly SpecialAction _action;

		private readonly int _amount;

		private readonly int _dice;
	}
}
