/*
 * Resolves a stunt that deals 1 damage to every target slot passing Eureka.IsValidTarget, checking
 * the upper and the lower row of each column and logging each hit. It then queues AdvanceTurn and
 * ends itself inside Start, without waiting for any message.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayEureka : PlayStateNode
	{
		public PlayEureka(CharacterId characterId)
		{
			this._characterId = characterId;
		}

		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;
			// Only when the acting character is WaldoButters is its stunt marked used and its
			// stunt card flipped; other characters go straight to the damage step without that
			// bookkeeping.
			if (this._characterId == CharacterId.WaldoButters)
			{
				Character character = gameState.GetCharacterForId(CharacterId.WaldoButters);
				character.StuntUsed = true;
				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.WaldoButters, true));
			}
			// The capacity of 12 only sizes the list up front; it still grows if more slots
			// qualify.
			List<TargetState> validTargets = new List<TargetState>(12);
			for (int column = 0; column < GameState.MaxTargetSlots; column++)
			{
				TargetState targetState = gameState.GetTargetState(TargetRow.Upper, column);
				if (Eureka.IsValidTarget(targetState))
				{
					GameLog.Instance.LogDamageTarget(this._characterId, targetState.CardId, 1);
					validTargets.Add(targetState);
				}
				targetState = gameState.GetTargetState(TargetRow.Lower, column);
				if (Eureka.IsValidTarget(targetState))
				{
					GameLog.Instance.LogDamageTarget(this._characterId, targetState.CardId, 1);
					validTargets.Add(targetState);
				}
			}
			if (validTargets.Count > 0)
			{
				PlayerActionHelper.DamageTargetList(validTargets, 1);
			}
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			base.End();
		}

		[SerializeField]
		private readonly CharacterId _characterId;
	}
}
