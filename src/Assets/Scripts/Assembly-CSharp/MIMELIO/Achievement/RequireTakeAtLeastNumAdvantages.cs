/*
 * With a set count, earned once AdvantagesTaken reaches NumAdvantages. With the default -1, every
 * target row and slot is scanned, and the condition is earned only if no non-null slot holds an
 * AdvantageCard from the book deck. An empty board therefore counts as earned.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireTakeAtLeastNumAdvantages : AchievementCondition
	{
		public int NumAdvantages = -1;

		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			if (this.NumAdvantages == -1)
			{
				for (int i = 0; i < Constants.TargetRows; i++)
				{
					for (int j = 0; j < GameState.MaxTargetSlots; j++)
					{
						TargetState targetState = gameState.GetTargetState(i, j);
						if (targetState != null)
						{
							object card = gameState.BookDeck.Cards[targetState.CardId];
							AdvantageCard advantageCard = card as AdvantageCard;
							if (advantageCard != null)
							{
								return false;
							}
						}
					}
				}
				return true;
			}
			return gameState.AdvantagesTaken >= this.NumAdvantages;
		}
	}
}
