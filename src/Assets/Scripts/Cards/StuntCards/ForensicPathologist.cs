/*
 * Talent for Waldo Butters. CanBePlayed answers from the damaged foes in both rows: it tracks the
 * highest damage seen and whether a foe at that level can be healed of all of it. IsValidTarget
 * checks cases for two damage from his effect. The play state is the move-damage talent set up
 * with foe amount 1, case amount 2 and flags true, false.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class ForensicPathologist : Talent
	{
		public ForensicPathologist()
		{
			// n/a
		}
		
		public bool RequiresReady
		{
			get { return false; }
		}
		
		public bool CanBePlayed
		{
			get
			{
				Data.GameState gameState = Session.Instance.GameState;
				
				// Only foes in the highest damage tier count. A new maximum replaces result with
				// that foe's heal check, and a tie is checked only while result is still false.
				// Example: foes at 2, 3, 3 damage: the 2 is checked, then the first 3 replaces
				// that answer, and the second 3 is checked only if the first 3 could not be
				// healed.
				bool result = false;
				
				int highestHealed = 0;
				result = false;
				for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
				{
					Data.TargetState targetState = gameState.GetTargetState(TargetRow.Upper, i);
					if (targetState != null && targetState.Damage >= 1)
					{
						Data.TargetCard targetCard = gameState.BookDeck.Cards[targetState.CardId];
						if (targetCard.Type == TargetType.Foe)
						{
							if (targetState.Damage > highestHealed)
							{
								highestHealed = targetState.Damage;
								result = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
							}
							else if (targetState.Damage == highestHealed && !result)
							{
								result = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
							}
						}
					}
					
					targetState = gameState.GetTargetState(TargetRow.Lower, i);
					if (targetState != null && targetState.Damage >= 1)
					{
						Data.TargetCard targetCard = gameState.BookDeck.Cards[targetState.CardId];
						if (targetCard.Type == TargetType.Foe)
						{
							if (targetState.Damage > highestHealed)
							{
								highestHealed = targetState.Damage;
								result = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
							}
							else if (targetState.Damage == highestHealed && !result)
							{
								result = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
							}
						}
					}
				}
				
				if (result)
				{
					for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
					{
						Data.TargetState targetState = gameState.GetTargetState(TargetRow.Upper, i);
						if (IsValidTarget(targetState))
						{
							result = true;
							break;
						}
						
						targetState = gameState.GetTargetState(TargetRow.Lower, i);
						if (IsValidTarget(targetState))
						{
							result = true;
							break;
						}
					}
					
					return result;
				}
				
				return false;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseTalentMoveDamage(CharacterId.WaldoButters, TargetType.Foe, 1,
				TargetType.Case, 2, true, false);
		}
		
		/// <summary>
		/// Any active case qualifies, even at 0 damage, provided Waldo Butters' effect may add 2 to
		/// its current damage.
		/// </summary>
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return false;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			return (targetCard.Type == TargetType.Case &&
				Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, CharacterId.WaldoButters, targetState.Damage, 2));
		}
	}
}
