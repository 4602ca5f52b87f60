/*
 * Applies a talent that deals 1 damage to a highest-value foe or case. FindTargets scans both rows
 * and tracks the highest Value among active foes and, separately, among active cases. It returns
 * the damageable targets at each peak, foes first. Zero candidates end the node and one is damaged
 * at once. Several open a pick-from-list prompt for the local active player or a wait view for
 * everyone else, and a TargetSelected message names the choice.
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
	public class UseCaptainOfTheWardensTalent : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		private ViewStateNode _promptOrWaitState;

		public UseCaptainOfTheWardensTalent(CharacterId characterId)
		{
			_characterId = characterId;
		}

		public override void Start()
		{
			RegisterHandlers(this);

			List<TargetState> validTargets = new List<TargetState>();
			FindTargets(_characterId, ref validTargets);
			if(validTargets.Count > 1)
			{
				Session session = Session.Instance;
				if(session.ActivePlayerIsLocal)
				{
					// The local prompt is not stored in _promptOrWaitState, so only the remote
					// wait view is closed by the message handler and by EndGame.
					ViewSequencer.Instance.EnqueueState(new PromptPickTargetFromList(validTargets, LocalizationManager.GetString(StringDomain.UI, "Play-Pick-CaseOrFoe-Target-Prompt")));
				}
				else
				{
					_promptOrWaitState = new WaitForRemoteTalent(_characterId);
					ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
				}
			}
			else if(validTargets.Count == 1)
			{
				TargetState ts = validTargets[0];
				ApplyEffect(ts.CardId);

				End();
			}
			else
			{
				End();
			}
		}

		public override void EndGame()
		{
			// Only a machine whose active player is remote ends here, after closing its wait view.
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				if(_promptOrWaitState != null)
				{
					_promptOrWaitState.End();
					_promptOrWaitState = null;
				}

				End();
			}
		}

		public static void FindTargets(CharacterId characterId, ref List<TargetState> targets)
		{
			GameState gameState = Session.Instance.GameState;
			// Peaks start at 0, so a target with Value 0 still passes the >= test.
			int highestFoe = 0;
			int highestCase = 0;
			List<TargetState> validFoes = new List<TargetState>();
			List<TargetState> validCases = new List<TargetState>();

			for(int i = 0; i < GameState.MaxTargetSlots; ++i)
			{
				TargetState ts = gameState.GetTargetState(TargetRow.Upper, i);
				if(ts != null && !ts.Inactive)
				{
					TargetCard tc = gameState.BookDeck.Cards[ts.CardId];
					if(tc.Type == TargetType.Foe)
					{
						// A higher value clears the list before the damage check. For example,
						// foes valued 3, 5, 5 yield both 5s. If a 5 cannot be damaged, the list is
						// still cleared, and the 3 is not added back.
						if(tc.Value > highestFoe)
						{
							validFoes.Clear();
							highestFoe = tc.Value;
						}

						if(tc.Value >= highestFoe && gameState.CanTargetBeDamagedByEffect(ts, characterId, ts.Damage))
						{
							validFoes.Add(ts);
						}
					}
					else if(tc.Type == TargetType.Case)
					{
						if(tc.Value > highestCase)
						{
							validCases.Clear();
							highestCase = tc.Value;
						}

						if(tc.Value >= highestCase && gameState.CanTargetBeDamagedByEffect(ts, characterId, ts.Damage))
						{
							validCases.Add(ts);
						}
					}
				}

				// The lower row in each column is scored by the same rules, after the upper row.
				ts = gameState.GetTargetState(TargetRow.Lower, i);
				if(ts != null && !ts.Inactive)
				{
					TargetCard tc = gameState.BookDeck.Cards[ts.CardId];
					if(tc.Type == TargetType.Foe)
					{
						if(tc.Value > highestFoe)
						{
							validFoes.Clear();
							highestFoe = tc.Value;
						}

						if(tc.Value >= highestFoe && gameState.CanTargetBeDamagedByEffect(ts, characterId, ts.Damage))
						{
							validFoes.Add(ts);
						}
					}
					else if(tc.Type == TargetType.Case)
					{
						if(tc.Value > highestCase)
						{
							validCases.Clear();
							highestCase = tc.Value;
						}

						if(tc.Value >= highestCase && gameState.CanTargetBeDamagedByEffect(ts, characterId, ts.Damage))
						{
							validCases.Add(ts);
						}
					}
				}
			}

			// The caller's list is cleared first, so any earlier contents are replaced.
			targets.Clear();
			targets.AddRange(validFoes);
			targets.AddRange(validCases);
		}

		private void ApplyEffect(int targetCardId)
		{
			GameState gameState = Session.Instance.GameState;
			TargetCard card = gameState.BookDeck.Cards[targetCardId];
			TargetState targetState = gameState.FindTargetState(targetCardId);

			// The amount is fixed at 1, both for the log and for the damage.
			GameLog.Instance.LogDamageTarget(_characterId, targetCardId, 1);
			PlayerActionHelper.DamageTarget(card, targetState, 1);
		}

		public void HandleMessage(TargetSelected message)
		{
			ApplyEffect(message.TargetId);

			if(_promptOrWaitState != null)
			{
				_promptOrWaitState.End();
			}

			End();
		}
	}
}
