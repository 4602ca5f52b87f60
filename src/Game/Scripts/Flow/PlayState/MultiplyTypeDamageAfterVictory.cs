/*
 * Raises the damage already on damaged target cards of a given type so that it ends up multiplied
 * by the stored factor. With the all flag set, every valid card in both rows is boosted at once.
 * Otherwise the local player picks one card, or a remote turn waits, until a TargetSelected
 * message names it. If no card qualifies, the node ends without changes.
 */
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class MultiplyTypeDamageAfterVictory: PlayStateNode
	{
		[SerializeField]
		private TargetType _targetType;
		[SerializeField]
		private int _multiplier;
		[SerializeField]
		private bool _all;

		private ViewStateNode		_waitState;

		public MultiplyTypeDamageAfterVictory(TargetType targetType, int multiplier, bool all)
		{
			_targetType = targetType;
			_multiplier = multiplier;
			_all = all;
		}

		public override void Start ()
		{
			RegisterHandlers(this);

			if(ValidTargetsRemaining())
			{
				// Each slot is checked just before its own boost, upper row before lower.
				if(_all)
				{
					GameState state = Session.Instance.GameState;
					for(int ii = 0; ii < GameState.MaxTargetSlots; ii++)
					{
						if(IsValidTarget(state.GetTargetState(TargetRow.Upper, ii), _targetType))
							ApplyEffect(state.GetTargetState(TargetRow.Upper, ii).CardId);

						if(IsValidTarget(state.GetTargetState(TargetRow.Lower, ii), _targetType))
							ApplyEffect(state.GetTargetState(TargetRow.Lower, ii).CardId);
					}
					End();
				}
				else
				{
					if(Session.Instance.ActivePlayerIsLocal)
						ViewSequencer.Instance.EnqueueState(new PromptPickTargetForDamageMultiplier(_targetType, _multiplier));
					else
					{
						_waitState = new WaitWithMessage("Play-Wait-Select-Target", Session.Instance.GameState.ActiveCharacterId);
						ViewSequencer.Instance.EnqueueState(_waitState);
					}
				}
			}
			else
			{
				End();
			}
		}

		/// <summary>
		/// Restoring the node re-registers handlers and prompts again, without repeating the
		/// valid-target check done in Start.
		/// </summary>
		protected override void Restart()
		{
			RegisterHandlers(this);
			PromptForTarget();
		}

		public override void EndGame()
		{
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				if(_waitState != null)
				{
					_waitState.End();
					_waitState = null;
				}
				End();
			}
		}

		private void PromptForTarget()
		{
			Session session = Session.Instance;
			if(session.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new PromptPickTargetForDamageMultiplier(_targetType, _multiplier));
			}
			else
			{
				_waitState = new WaitWithMessage("Play-Wait-Select-Target", session.GameState.ActiveCharacterId);
				ViewSequencer.Instance.EnqueueState(_waitState);
			}
		}

		private bool ValidTargetsRemaining()
		{
			GameState state = Session.Instance.GameState;
			for (int ii = 0; ii < GameState.MaxTargetSlots; ii++)
			{
				if (IsValidTarget(state.GetTargetState(TargetRow.Upper, ii), _targetType))
					return true;

				if (IsValidTarget(state.GetTargetState(TargetRow.Lower, ii), _targetType))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A card qualifies when all of these hold: it is active; it matches the type, where a
		/// combined type accepts either of its two types and any other type value skips this check;
		/// it carries at least 1 damage; its damage is still below its Value; and the game state
		/// lets the active character add the extra damage.
		/// </summary>
		private bool IsValidTarget(TargetState targetState, TargetType type)
		{
			if (targetState == null || targetState.Inactive)
				return false;

			GameState state = Session.Instance.GameState;
			TargetCard card = state.BookDeck.Cards[targetState.CardId];
			switch (type)
			{
			case TargetType.Advantage:
			case TargetType.Case:
			case TargetType.Foe:
			case TargetType.Obstacle:
				if(card.Type != type)
					return false;
				break;
			case TargetType.AdvantageOrObstacle:
				if(card.Type != TargetType.Advantage && card.Type != TargetType.Obstacle)
					return false;
				break;
			case TargetType.CaseOrFoe:
				if(card.Type != TargetType.Case && card.Type != TargetType.Foe)
					return false;
				break;
			}

			if(targetState.Damage < 1)
				return false;
			
			if(targetState.Damage >= card.Value)
				return false;

			// The extra amount is Damage * _multiplier - Damage, so 2 damage with a multiplier of
			// 3 asks about 4 more.
			return state.CanTargetBeDamagedByEffect(targetState, state.ActiveCharacterId, targetState.Damage, targetState.Damage * _multiplier - targetState.Damage);
		}

		public void HandleMessage(TargetSelected message)
		{
			if(_waitState != null)
			{
				_waitState.End();
				_waitState = null;
			}
			ApplyEffect(message.TargetId);
			End();
		}

		/// <summary>
		/// Adds Damage * (_multiplier - 1) on top of the current damage, which is read before the
		/// call. For example, 2 damage with a multiplier of 3 becomes 6, while a multiplier of 1
		/// adds nothing.
		/// </summary>
		private void ApplyEffect(int targetId)
		{
			GameState state = Session.Instance.GameState;
			TargetCard card = state.BookDeck.Cards[targetId];
			TargetState cardState = state.FindTargetState(targetId);
			GameLog.Instance.LogDamageTarget(state.ActiveCharacterId, targetId, cardState.Damage * (_multiplier - 1));
			Gameplay.PlayerActionHelper.DamageTarget(card, cardState, cardState.Damage * (_multiplier - 1));
		}
	}
}
