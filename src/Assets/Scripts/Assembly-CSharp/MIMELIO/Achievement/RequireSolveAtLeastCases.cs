/*
 * Any negative NumCases means no CaseCard may remain in any non-null target slot, so an empty
 * board passes. Otherwise solved cases are counted. For example, a NumCases of 0, the field
 * default, always passes because Count >= 0.
 */
using MIMELIO.Data;

namespace MIMELIO.Achievement
{
	public class RequireSolveAtLeastCases : AchievementCondition
	{
		public int NumCases;

		public override bool IsEarned()
		{
			GameState gameState = Session.Instance.GameState;
			if (this.NumCases < 0)
			{
				for (int i = 0; i < Constants.TargetRows; i++)
				{
					for (int j = 0; j < GameState.MaxTargetSlots; j++)
					{
						TargetState targetState = gameState.GetTargetState(i, j);
						if (targetState != null)
						{
							object card = gameState.BookDeck.Cards[targetState.CardId];
							CaseCard caseCard = card as CaseCard;
							if (caseCard != null)
							{
								return false;
							}
						}
					}
				}
				return true;
			}
			return gameState.CasesSolved.Count >= this.NumCases;
		}
	}
}
