/*
 * Deals 1 damage to every target in both rows that AlphaPackAttack.IsValidTarget accepts for the
 * character. When that character is BillyAndGeorgia, their stunt is marked used and its card is
 * flipped first. Each slot index up to MaxTargetSlots is checked in the upper row and then the
 * lower row. Valid targets are logged one by one and collected, then damaged together in one
 * DamageTargetList call before AdvanceTurn is enqueued and the node ends.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayAlphaPackAttack : PlayStateNode
	{
		[SerializeField]
		private readonly CharacterId _characterId;

		public PlayAlphaPackAttack(CharacterId characterId)
		{
			_characterId = characterId;
		}

		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;

			if (_characterId == CharacterId.BillyAndGeorgia)
			{
				Data.Character character = gameState.GetCharacterForId(CharacterId.BillyAndGeorgia);
				character.StuntUsed = true;
				
				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.BillyAndGeorgia, true));
			}

			// 12 is only an initial capacity; the list grows if more targets qualify.
			List<TargetState> targetStates = new List<TargetState>(12);
			for (int i = 0; i < GameState.MaxTargetSlots; i++)
			{
				TargetState targetState = gameState.GetTargetState(TargetRow.Upper, i);
				if (AlphaPackAttack.IsValidTarget(_characterId, targetState))
				{
					GameLog.Instance.LogDamageTarget(_characterId, targetState.CardId, 1);
					targetStates.Add(targetState);
				}

				targetState = gameState.GetTargetState(TargetRow.Lower, i);
				if (AlphaPackAttack.IsValidTarget(_characterId, targetState))
				{	
					GameLog.Instance.LogDamageTarget(_characterId, targetState.CardId, 1);
					targetStates.Add(targetState);
				}
			}

			// Skips the damage call entirely when no slot held a valid target, while the turn
			// still advances.
			if (targetStates.Count > 0)
			{
				PlayerActionHelper.DamageTargetList(targetStates, 1);
			}

			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			End();
		}
		
	}
}
