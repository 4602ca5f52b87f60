/*
 * After the action card is used, always stages an ActAfter play state built from the character,
 * action, amount and dice given to the constructor. The used card, target, row and slot arguments
 * are ignored.
 */
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class ActAfterAlways : ActionSpecial
	{
		public ActAfterAlways(CharacterId characterId, SpecialAction action, int amount, int dice)
		{
			this._characterId = characterId;
			this._action = action;
			this._amount = amount;
			this._dice = dice;
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			MIMELIO.Flow.PlayState.ActAfter state = new MIMELIO.Flow.PlayState.ActAfter(this._characterId, this._action, this._amount, this._dice);
			MIMELIO.Flow.PlaySequencer.Instance.StageState(state);
		}

		private readonly CharacterId _characterId;

		private readonly SpecialAction _action;

		private readonly int _amount;

		private readonly int _dice;
	}
}
