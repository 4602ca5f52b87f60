/*
 * Action special that, after its action card is used on a target, damages the targets on either
 * side of that slot in the same row by a fixed amount for a given character. A neighbour is added
 * only if it is a foe or case that this character's effect may damage by that amount. The
 * collected pairs are then damaged in order.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class Pbaoe : ActionSpecial
	{
		private readonly CharacterId _characterId;
		private readonly int _amount;
		
        public Pbaoe(CharacterId characterId, int amount)
		{
			_characterId = characterId;
			_amount = amount;
		}
		
		public override void AfterUse(Data.PlayerCardId actionCard, Data.TargetCard targetCard, TargetRow row, int slot)
		{
			Data.GameState gameState = Session.Instance.GameState;
			
			System.Collections.Generic.List<Data.TargetState> targetStates =
				new System.Collections.Generic.List<Data.TargetState>();
			System.Collections.Generic.List<Data.TargetCard> targetCards =
				new System.Collections.Generic.List<Data.TargetCard>();
			
			Data.TargetState leftAdjacentTarget = gameState.GetTargetState(row, slot - 1);
			
			Data.TargetState rightAdjacentTarget;
			// For any target that is not an obstacle, the right neighbour is read at slot itself;
			// only obstacles read slot + 1.
			if (targetCard.Type != TargetType.Obstacle)
			{
				rightAdjacentTarget = gameState.GetTargetState(row, slot);
			}
			else
			{
				rightAdjacentTarget = gameState.GetTargetState(row, slot + 1);
			}
			
			if (leftAdjacentTarget != null)
			{
				AddValidTargetToLists(leftAdjacentTarget, targetStates, targetCards);
			}
			
			if (rightAdjacentTarget != null)
			{
				AddValidTargetToLists(rightAdjacentTarget, targetStates, targetCards);
			}
			
			for (int i = 0; i < targetStates.Count; i++)
			{
				int amountToApply = _amount;
				
				Gameplay.PlayerActionHelper.DamageTarget(targetCards[i], targetStates[i], amountToApply);
			}
		}
		
		/// <summary>
		/// Both lists grow in lockstep, so index i in the damage loop pairs each state with its own
		/// card.
		/// </summary>
		private void AddValidTargetToLists(Data.TargetState targetState, System.Collections.Generic.List<Data.TargetState> targetStates,
			System.Collections.Generic.List<Data.TargetCard> targetCards)
		{
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			if (targetCard.Type == TargetType.Foe || targetCard.Type == TargetType.Case)
			{
				if (Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, _characterId, targetState.Damage, _amount))
				{
					targetStates.Add(targetState);
					targetCards.Add(targetCard);
				}
			}
		}
	}
}
