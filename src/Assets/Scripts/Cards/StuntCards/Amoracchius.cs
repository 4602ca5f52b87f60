/*
 * Manual stunt. It can be played only when some active foe in either row is undamaged and Michael
 * Carpenter's effect may damage it by three.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class Amoracchius : Stunt
	{
		public Amoracchius()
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
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.MichaelCarpenter)
		{
			return new Flow.PlayState.PlayAmoracchius(characterId);
		}
		
		/// <summary>
		/// Only Guaranteed or Invalid is returned. The damage check always names Michael Carpenter,
		/// whoever plays the card, with current damage 0 and amount 3, so a foe carrying 1 damage
		/// is Invalid.
		/// </summary>
		public static TargetValidity IsValidTarget(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return TargetValidity.Invalid;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			if (targetCard.Type == TargetType.Foe && targetState.Damage == 0 &&
				Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, CharacterId.MichaelCarpenter, targetState.Damage, 3))
			{
				return TargetValidity.Guaranteed;
			}
			
			return TargetValidity.Invalid;
		}
	}
}
