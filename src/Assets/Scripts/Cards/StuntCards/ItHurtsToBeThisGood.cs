/*
 * Talent for Carlos Ramirez, checked in stages. A foe must remain. Then a source case must be
 * damaged and healable of all its damage (IsValidSource). Then a destination is picked among foes
 * by highest damage, and his effect must be able to damage it by two. The play state is the
 * move-damage talent with case amount 1, foe amount 2 and flags false, true.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class ItHurtsToBeThisGood : Talent
	{
		public ItHurtsToBeThisGood()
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
				
				bool result = true;
				result &= gameState.FoesRemaining > 0;
				// Returns false early when no foes remain, so neither scan runs.
				if (!result) return false;
				
				// The source scan stops at the first valid case, testing upper before lower at
				// each index.
				result = false;
				for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
				{
					Data.TargetState targetState = gameState.GetTargetState(TargetRow.Upper, i);
					if (targetState != null && !targetState.Inactive)
					{
						if (IsValidSource(targetState))
						{
							result = true;
							break;
						}
					}
					
					targetState = gameState.GetTargetState(TargetRow.Lower, i);
					if (targetState != null && !targetState.Inactive)
					{
						if (IsValidSource(targetState))
						{
							result = true;
							break;
						}
					}
				}
				
				if (result)
				{
					//NOTE: The result says there's at least some valid option to play
					//the talent on, but there's no valid destination yet.
					int highestHealed = 0;
					result = false;
					for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
					{
						Data.TargetState targetState = gameState.GetTargetState(TargetRow.Upper, i);
						if (targetState != null)
						{
							Data.TargetCard targetCard = gameState.BookDeck.Cards[targetState.CardId];
							if (targetCard.Type == TargetType.Foe)
							{
								if (targetState.Damage > highestHealed)
								{
									highestHealed = targetState.Damage;
									result = gameState.CanTargetBeDamagedByEffect(targetState, CharacterId.CarlosRamirez, targetState.Damage, 2);
								}
								else if (targetState.Damage == highestHealed && !result)
								{
									result = gameState.CanTargetBeDamagedByEffect(targetState, CharacterId.CarlosRamirez, targetState.Damage, 2);
								}
							}
						}
						
						targetState = gameState.GetTargetState(TargetRow.Lower, i);
						if (targetState != null)
						{
							Data.TargetCard targetCard = gameState.BookDeck.Cards[targetState.CardId];
							if (targetCard.Type == TargetType.Foe)
							{
								if (targetState.Damage > highestHealed)
								{
									highestHealed = targetState.Damage;
									result = gameState.CanTargetBeDamagedByEffect(targetState, CharacterId.CarlosRamirez, targetState.Damage, 2);
								}
								else if (targetState.Damage == highestHealed && !result)
								{
									result = gameState.CanTargetBeDamagedByEffect(targetState, CharacterId.CarlosRamirez, targetState.Damage, 2);
								}
							}
						}
					}
				}
				
				return result;
			}
		}
		
		/// <summary>
		/// A source must be an active case with at least one damage that can have all of its
		/// current damage healed.
		/// </summary>
		public static bool IsValidSource(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return false;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			return (targetCard.Type == TargetType.Case && targetState.Damage >= 1 &&
				Session.Instance.GameState.CanTargetBeHealedByEffect(targetState, targetState.Damage));
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseTalentMoveDamage(CharacterId.CarlosRamirez, TargetType.Case, 1,
				TargetType.Foe, 2, false, true);
		}
	}
}
