/*
 * Manual stunt. It can be played when any active foe or case in either row already carries at
 * least one damage, and it then starts its own play state.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class FocusOurEfforts : Stunt
	{
		public FocusOurEfforts()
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
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.AnastasiaLuccio)
		{
			return new Flow.PlayState.PlayFocusOurEfforts(characterId);
		}
		
		/// <summary>
		/// No effect-permission check is made and the acting character plays no part: any active
		/// foe or case with damage 1 or more is valid.
		/// </summary>
		public static bool IsValidTarget(Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return false;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			return (targetState.Damage >= 1 &&
				(targetCard.Type == TargetType.Foe || targetCard.Type == TargetType.Case));
		}
	}
}
