/*
 * Applies a talent that deals damage to one target of a given type. FindTargets collects active
 * targets of that type in both rows whose current damage meets the minimum and that can take the
 * extra damage. One match is damaged at once; several lead to a prompt for the local active player
 * or a wait view for everyone else, and the OneDamageTalentPlayed message then names the chosen
 * card. With no match the node just ends.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class UseAddDamageTalent : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		[SerializeField]
		private TargetType _targetType;

		/// <summary>
		/// Set only by BreakTie; it keeps Start from ending the node while a choice is pending.
		/// </summary>
		[SerializeField]
		private bool _breakTie;

		[SerializeField]
		private int _minStartingDamage;

		[SerializeField]
		private int _damage;

		private ViewStateNode _promptOrWaitState;

		/// <summary>
		/// This form deals 1 damage with no minimum, so any active target of the type that can take
		/// 1 damage qualifies.
		/// </summary>
		public UseAddDamageTalent(CharacterId characterId, TargetType type)
		{
			_characterId = characterId;
			_targetType = type;
			_minStartingDamage = 0;
			_damage = 1;
		}

		public UseAddDamageTalent(CharacterId characterId, TargetType type, int minStartingDamage, int damage)
		{
			_characterId = characterId;
			_targetType = type;
			_minStartingDamage = minStartingDamage;
			_damage = damage;
		}

		public override void Start()
		{
			RegisterHandlers(this);

			List<TargetState> validTargets;
			if(FindTargets(_targetType, _characterId, _minStartingDamage, _damage, out validTargets))
			{
				if(validTargets.Count > 1)
				{
					BreakTie(validTargets);
				}
				else
				{
					ApplyEffect(validTargets[0].CardId);
				}
			}

			// When a tie is pending, HandleMessage ends the node instead of Start.
			if(!_breakTie)
			{
				End();
			}
		}

		/// <summary>
		/// Results are ordered column by column, upper row before lower row.
		/// </summary>
		public static bool FindTargets(TargetType type, CharacterId characterId, int minStartingDamage, int damage, out List<TargetState> validTargets)
		{
			validTargets = new List<TargetState>();
			bool validTarget = false;
			for(int col = 0; col < GameState.MaxTargetSlots; ++col)
			{
				TargetState ts = FindColumnTarget(TargetRow.Upper, col, type, characterId);
				if(ts != null)
				{
					// validTarget is reassigned for each slot, then ANDed with the damage check.
					// For example, with minStartingDamage 2, a target at damage 1 is rejected
					// whatever CanReceiveDamage returns.
					validTarget = ts.Damage >= minStartingDamage;
					validTarget &= CanReceiveDamage(ts, characterId, damage);

					if(validTarget)
					{
						validTargets.Add(ts);
					}
				}

				ts = FindColumnTarget(TargetRow.Lower, col, type, characterId);
				if(ts != null)
				{
					validTarget = ts.Damage >= minStartingDamage;
					validTarget &= CanReceiveDamage(ts, characterId, damage);

					if(validTarget)
					{
						validTargets.Add(ts);
					}
				}
			}

			return validTargets.Count > 0;
		}

		/// <summary>
		/// Only the single slot at row and column is checked; it returns null for an empty,
		/// inactive or wrong-type slot.
		/// </summary>
		private static TargetState FindColumnTarget(TargetRow row, int column, TargetType type, CharacterId characterId)
		{
			GameState gameState = Session.Instance.GameState;
			TargetState top = gameState.GetTargetState(row, column);
			if(IsRightType(top, type))
			{
				return top;
			}

			return null;
		}

		private static bool IsRightType(TargetState targetState, TargetType targetType)
		{
			return targetState != null && !targetState.Inactive && Session.Instance.GameState.BookDeck.Cards[targetState.CardId].Type == targetType;
		}

		private static bool CanReceiveDamage(TargetState targetState, CharacterId characterId, int damage = 1)
		{
			// The game state is given the target's current damage together with the proposed
			// amount.
			return Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, characterId, targetState.Damage, damage);
		}

		private void ApplyEffect(int targetCardId)
		{
			GameState gameState = Session.Instance.GameState;
			TargetCard card = gameState.BookDeck.Cards[targetCardId];
			TargetState targetState = gameState.FindTargetState(targetCardId);

			// The damage is logged before it is applied.
			GameLog.Instance.LogDamageTarget(_characterId, targetCardId, _damage);
			PlayerActionHelper.DamageTarget(card, targetState, _damage);
		}

		private void BreakTie(List<TargetState> validTargets)
		{
			Session session = Session.Instance;
			if(session.ActivePlayerIsLocal)
			{
				_promptOrWaitState = new PromptAddDamageTalent(_characterId, _targetType, _minStartingDamage, _damage);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
			else
			{
				_promptOrWaitState = new WaitForRemoteTalent(_characterId);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}

			_breakTie = true;
		}

		public void HandleMessage(OneDamageTalentPlayed message)
		{
			ApplyEffect(message.TargetCardId);

			// The prompt or wait view is closed after the damage is applied, and then the node
			// ends.
			if(_promptOrWaitState != null)
			{
				_promptOrWaitState.End();
				_promptOrWaitState = null;
			}

			End();
		}
	}
}
