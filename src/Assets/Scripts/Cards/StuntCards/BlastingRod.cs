/*
 * Manual stunt. It can be played only when some slot in either row holds an active foe whose value
 * minus current damage is at most 4 and which Harry Dresden's effect may damage by 4.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class BlastingRod : Stunt
	{
		public BlastingRod()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
			{
				if (IsValidTarget(gameState.GetTargetState(TargetRow.Upper, i)) == TargetValidity.Guaranteed)
				{
					return true;
				}
				if (IsValidTarget(gameState.GetTargetState(TargetRow.Lower, i)) == TargetValidity.Guaranteed)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool IsAutomatic
		{
			get { return false; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.HarryDresden)
		{
			return new Flow.PlayState.PlayBlastingRod(characterId);
		}
		
		/// <summary>
		/// Example: a foe of value 6 with 2 damage gives 6 - 2 = 4 and qualifies; with 1 damage it
		/// gives 5 and is Invalid. The effect check always names Harry Dresden, whoever plays the
		/// card.
		/// </summary>
		public static TargetValidity IsValidTarget(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return TargetValidity.Invalid;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			if (targetCard.Type == TargetType.Foe && targetCard.Value - targetState.Damage <= 4 &&
				Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, CharacterId.HarryDresden, targetState.Damage, 4))
			{
				return TargetValidity.Guaranteed;
			}
			
			return TargetValidity.Invalid;
		}
	}
}
