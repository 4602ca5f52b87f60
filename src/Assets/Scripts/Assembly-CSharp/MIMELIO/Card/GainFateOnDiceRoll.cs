/*
 * After use, totals the chosen kind of roll for the played action card. The total is the card's
 * base stat from static deck data plus the matching locked roll sum from game state. A fate
 * adjustment is staged only when that total lies within the inclusive min and max.
 */
using System;
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class GainFateOnDiceRoll : ActionSpecial
	{
		public GainFateOnDiceRoll(DiceRollType rollType, int fateAmount, int minRoll, int maxRoll)
		{
			this._rollType = rollType;
			this._fateAmount = fateAmount;
			this._minRoll = minRoll;
			this._maxRoll = maxRoll;
		}

		public override void AfterUse(PlayerCardId actionCard, MIMELIO.Data.TargetCard targetCard, TargetRow row, int slot)
		{
			this.AdjustFateBasedOnRoll(actionCard);
		}

		public void AdjustFateBasedOnRoll(PlayerCardId playerCardId)
		{
			ActionCard actionCard = StaticData.CharacterDecks[(int)playerCardId.DeckId].Cards[playerCardId.CardId];
			GameState gameState = Session.Instance.GameState;
			int num = 0;
			switch (this._rollType)
			{
			case DiceRollType.Range:
				num = actionCard.Range + gameState.LockedActionCardRangeRollSum;
				break;
			case DiceRollType.Fate:
				num = actionCard.FPs + gameState.LockedActionCardFateRollSum;
				break;
			case DiceRollType.Damage:
				num = actionCard.Damage + gameState.LockedActionCardDamageRollSum;
				break;
			// Targets has no base stat on the card, so only the locked roll sum counts. A roll
			// type not listed in the switch leaves the total at 0.
			case DiceRollType.Targets:
				num = gameState.LockedActionCardTargetRollSum;
				break;
			}
			// Example: a Range of 2 plus a locked range sum of 3 gives 5. With min 4 and max 6 the
			// fate amount is staged; with min 6 it is not.
			if (num < this._minRoll || num > this._maxRoll)
			{
				return;
			}
			MIMELIO.Flow.PlayState.AdjustAvailableFate state = new MIMELIO.Flow.PlayState.AdjustAvailableFate(this._fateAmount, false);
			MIMELIO.Flow.PlaySequencer.Instance.StageState(state);
		}

		private readonly int _fateAmount;

		private readonly int _minRoll;

		private readonly int _maxRoll;

		private readonly DiceRollType _rollType;
	}
}
