/*
 * Range-only form of the roll check. After use, the played card's base Range is added to the
 * locked range roll sum, and a fate adjustment is staged when the total lies within the inclusive
 * min and max.
 */
using System;
using MIMELIO.Data;

namespace MIMELIO.Card
{
	public class GainFateOnRangeRoll : ActionSpecial
	{
		public GainFateOnRangeRoll(int fateAmount, int minRoll, int maxRoll)
		{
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
			int num = actionCard.Range + gameState.LockedActionCardRangeRollSum;
			// Example: a Range of 1 plus a sum of 2 gives 3. With min 3 and max 5 the adjustment
			// is staged; with min 4 it is not.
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
	}
}
