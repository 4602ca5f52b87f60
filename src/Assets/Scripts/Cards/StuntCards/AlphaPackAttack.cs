/*
 * Automatic stunt. It can be played when any slot in either row holds an already damaged foe that
 * the acting character's effect can damage by one more.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class AlphaPackAttack : Stunt
	{
		public AlphaPackAttack()
		{
			// n/a
		}
		
		public bool CanBePlayedBy(CharacterId characterId)
		{
			Data.GameState gameState = Session.Instance.GameState;
			for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
			{
				if (IsValidTarget(characterId, gameState.GetTargetState(TargetRow.Upper, i)))
				{
					return true;
				}
				if (IsValidTarget(characterId, gameState.GetTargetState(TargetRow.Lower, i)))
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool IsAutomatic
		{
			get { return true; }
		}
		
		public Flow.PlayStateNode CreatePlayState(CharacterId characterId = CharacterId.BillyAndGeorgia)
		{
			return new Flow.PlayState.PlayAlphaPackAttack(characterId);
		}
		
		/// <summary>
		/// Null or inactive slots return false before the book deck lookup. A foe at 0 damage
		/// fails; a foe at 1 or more passes if the effect check allows one more point.
		/// </summary>
		public static bool IsValidTarget(CharacterId actorId, Data.TargetState targetState)
		{
			if (targetState == null || targetState.Inactive)
				return false;
			
			Data.TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
			return (targetCard.Type == TargetType.Foe && targetState.Damage >= 1 &&
				Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, actorId, targetState.Damage, 1));
		}
	}
}
