namespace MIMELIO.Card
{
	// Consider this a side effect to a Target card.
	// Limits the range of the action to this target Range meters
	public class ActionRangeLimiter : TargetSpecial
	{
		public ActionRangeLimiter(ActionType actionType, int range)
		{ 
			Range = range;
			ActionType = actionType;
		}

		/// <summary>
		/// Both values are fixed at construction; only this class can set them.
		/// </summary>
		public int Range { get; private set; }
		public ActionType ActionType { get; private set; }
	}
}
