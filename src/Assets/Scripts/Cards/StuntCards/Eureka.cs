/*
 * Manual stunt. It can be played when some active case in either row already has damage and Waldo
 * Butters' effect can still damage it by one.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class Eureka : Stunt
	{
		public Eureka()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
			{
				if (IsValidTarget(gameState.GetTargetState(TargetRow.Upper, i)))
				{
					return true;
				}
				if (IsValidTarget(gameState.GetTargetState(TargetRow.Lower, i)))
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
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.WaldoButters)
		{
			return new Flow.PlayState.PlayEureka(characterId);
		}
		
		/// <summary>
		/// Only cases pass; a foe never does. A case with 0 damage fails even if it could take
		/// damage; at 1 or more, the effect check decides.
		/// </summary>
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return false;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			return (targetCard.Type == TargetType.Case && targetState.Damage >= 1 &&
				Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, CharacterId.WaldoButters, targetState.Damage, 1));
		}
	}
}
