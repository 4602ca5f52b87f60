/*
 * Action special that replaces normal target selection with a view state asking for an action
 * target plus an adjacent card of the configured type.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class TakeAdjacentObstacleOrAdvantage : ActionSpecial
	{
		private readonly TargetType _adjacentTargetType;
		private readonly bool _optional;
		
        /// <summary>
        /// The default setup accepts advantages or obstacles and makes the adjacent pick optional.
        /// </summary>
        public TakeAdjacentObstacleOrAdvantage()
		{
			_adjacentTargetType = TargetType.AdvantageOrObstacle;
			_optional = true;
		}
		
        public TakeAdjacentObstacleOrAdvantage(TargetType targetType, bool optional)
		{
			_adjacentTargetType = targetType;
			_optional = optional;
		}
		
		public override void SelectTarget(int playerIdx, CharacterId deckId, int cardId, bool ignoreFateCost)
		{
			Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.SelectActionTargetAndAdjacent(
				playerIdx, deckId, cardId, _adjacentTargetType, 0, ignoreFateCost, _optional));
		}
	}
}
