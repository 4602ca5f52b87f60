/*
 * Adds the fate amount to the cost only when the roll lies within min and max inclusive. For
 * example, a roll of 4 in a range of 3 to 4, with a cost of 2 and an amount of -1, gives 1.
 */
namespace MIMELIO.Card
{
	public class ModifyCostOnRoll : ActionSpecial
	{
		public ModifyCostOnRoll(int fateAmount, int minRoll, int maxRoll)
		{
			this._fateAmount = fateAmount;
			this._minRoll = minRoll;
			this._maxRoll = maxRoll;
		}

		public int AdjustCostBasedOnRoll(int totalActionRoll, int initialCost)
		{
			if (totalActionRoll < this._minRoll || totalActionRoll > this._maxRoll)
			{
				return initialCost;
			}
			return initialCost + this._fateAmount;
		}

		private readonly int _fateAmount;

		private readonly int _minRoll;

		private readonly int _maxRoll;
	}
}
