/*
 * Runs one roll of a showdown. Start scans both target rows for a target that the current Showdown
 * rates Rollable. If there is none, it queues the victory or defeat ending, marks the game as not
 * in progress and ends. Otherwise the local showdown lead gets a roll prompt and every other
 * player a wait view, and the node waits for a ShowdownRoll message. That handler rolls the chosen
 * option's dice, applies any modification, logs and shows the result, stages the fate cost,
 * damages the target and queues a new RunShowdown. Showdown therefore repeats one roll at a time
 * until nothing is rollable.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class RunShowdown : PlayStateNode
	{
		private ViewStateNode _promptOrWaitState;

		public override void Start()
		{
			RegisterHandlers(this);

			Session session = Session.Instance;
			GameState gameState = Session.Instance.GameState;
			Showdown showdown = gameState.BookDeck.Showdowns[gameState.ShowdownIdx];

			bool hasRollableTargets = false;
			// Each column is checked upper row first, then lower row, and the scan stops at the
			// first rollable target.
			for(int i = 0; i < GameState.MaxTargetSlots; ++i)
			{
				TargetState ts = gameState.GetTargetState(TargetRow.Upper, i);
				if(ts != null && showdown.DetermineRollableStatus(ts) == RollableStatus.Rollable)
				{
					hasRollableTargets = true;
					break;
				}

				ts = gameState.GetTargetState(TargetRow.Lower, i);
				if(ts != null && showdown.DetermineRollableStatus(ts) == RollableStatus.Rollable)
				{
					hasRollableTargets = true;
					break;
				}
			}


			// There are no rollable targets in the showdown
			if(!hasRollableTargets)
			{
				// Victory
				if(gameState.CheckVictory())
				{
					EnqueueState(new EndGameVictory());
				}
				// Defeat
				else
				{
					EnqueueState(new EndGameDefeat());
				}

				GameStats.Instance.GameEnding();
				Session.Instance.GameState.InProgress = false;
				End();
				return;
			}

			// Whether this machine prompts or waits depends only on the showdown lead matching the
			// current local character.
			if(session.GameState.ShowdownLead == session.CurrentLocalCharacterId)
			{
				_promptOrWaitState = new PromptShowdownRoll();
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
			else
			{
				_promptOrWaitState = new WaitShowdownRoll();
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
		}

		public override void EndGame()
		{
			// Non-lead machines close their wait view and end here. The lead's node stays open.
			if(Session.Instance.GameState.ShowdownLead != Session.Instance.CurrentLocalCharacterId)
			{
				Debug.Log("EndGame - not showdown lead");
				if(_promptOrWaitState != null)
				{
					Debug.Log("Ending wait state");
					_promptOrWaitState.End();
					_promptOrWaitState = null;
				}

				End();
			}
			else
			{
				Debug.Log("EndGame - showdown lead");
			}
		}

		public void HandleMessage(ShowdownRoll message)
		{
			// The prompt or wait view is closed before any result views are queued.
			if(_promptOrWaitState != null)
			{
				_promptOrWaitState.End();
				_promptOrWaitState = null;
			}

			Session session = Session.Instance;
			GameState gameState = session.GameState;
			BookDeck bookDeck = gameState.BookDeck;
			TargetCard card = bookDeck.Cards[message.TargetCardId];
			TargetState targetState = gameState.FindTargetState(message.TargetCardId);

			Showdown showdown = bookDeck.Showdowns[gameState.ShowdownIdx];

			// check for dice roll inc/dec
			ShowdownOption option = (card.Type == TargetType.Case ? showdown.CaseOptions : showdown.FoeOptions)[message.ShowdownOption];

			List<int> roll = new List<int>(session.GetDiceRoll(option.Dice));
			List<int> modifiedRoll = new List<int>(roll.Count);

			TargetState modCard;
			bool modified = gameState.ModifyDiceRoll(DiceRollType.None, roll, modifiedRoll, out modCard);
			// Damage is BaseVal plus the modified dice, floored at 0. For example, BaseVal 2 with
			// dice [1, 3] gives 6, and a sum of -1 becomes 0.
			int baseAmount = option.BaseVal;
			for(int i = 0; i < modifiedRoll.Count; ++i)
			{
				baseAmount += modifiedRoll[i];
			}

			baseAmount = Mathf.Max(0, baseAmount);

			GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, roll);

			if(modified)
			{
				GameLog.Instance.LogModifyDiceRoll(gameState.ActiveCharacterId, roll, modifiedRoll);

				// The unmodified outcome is recomputed from the raw roll and floored the same way.
				// It is shown first, then the modifying card, then the final result queued below.
				int expectedBase = option.BaseVal;
				for(int i = 0; i < roll.Count; ++i)
				{
					expectedBase += roll[i];
				}

				expectedBase = Mathf.Max(0, expectedBase);
				ViewSequencer.Instance.EnqueueState(new ShowdownRollResult(option, roll, targetState.CardId, expectedBase));
				ViewSequencer.Instance.EnqueueState(new ShowDetailCard(modCard, true));
			}

			int fp = option.FPs;
			GameLog.Instance.LogShowdownRoll(gameState.ActiveCharacterId, card.Id, fp, option.BaseVal, baseAmount, modifiedRoll);
			ViewSequencer.Instance.EnqueueState(new ShowdownRollResult(option, modifiedRoll, targetState.CardId, baseAmount));
			// The option's FPs are staged as a negative fate adjustment.
			PlaySequencer.Instance.StageState(new AdjustAvailableFate(-fp, false));

			PlayerActionHelper.DamageTarget(card, targetState, baseAmount);
			// The flag is set after damage is applied.
			targetState.RolledShowdown = true;

			// A fresh RunShowdown repeats the rollable check and the victory or defeat decision
			// after this roll.
			EnqueueState(new PlayState.RunShowdown());

			End();
		}
	}
}
