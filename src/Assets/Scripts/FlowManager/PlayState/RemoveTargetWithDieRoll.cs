/*
 * Resolves a target card's die-roll special. Start looks up the card's TargetSpecialWithDieRoll,
 * rolls its dice through the session and lets the game state modify the roll. It queues views of
 * the raw roll and of any modified roll, then passes the final dice and total to the special's
 * Finish and ends. When MollyCarpenter is active, her talent is ready and no showdown is running,
 * the node stops after queuing the views and waits for a MollyTalentFired message, which may
 * replace the roll before Finish runs. Restart re-reads the special and prompts again, so a
 * resumed node goes back to that waiting point.
 */
using System.Collections.Generic;
using MIMELIO.Card;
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
	public class RemoveTargetWithDieRoll : PlayStateNode
	{
		/// <summary>
		/// The card id and the roll are serialized; Restart and the message handler rely on these
		/// values being kept.
		/// </summary>
		[SerializeField]
		private int _targetCardId;

		[SerializeField]
		private List<int> _diceRoll;

		[SerializeField]
		private int _diceRollTotal;

		/// <summary>
		/// Not serialized; Start and Restart both read it again from the book deck using
		/// _targetCardId.
		/// </summary>
		private TargetSpecialWithDieRoll _special;

		private string _stateName = "RemoveTargetCardWithDieRoll";

		public override string StateName
		{
			get { return _stateName; }
		}

		public RemoveTargetWithDieRoll(int cardId)
		{
			_targetCardId = cardId;
			// The card id is appended for display, so card 12 gives "RemoveTargetCardWithDieRoll
			// (12)".
			_stateName = "RemoveTargetCardWithDieRoll (" + cardId + ")";
		}

		public override void Start()
		{
			RegisterHandlers(this);

			Session session = Session.Instance;
			GameState gameState = session.GameState;

			_special = gameState.BookDeck.Cards[_targetCardId].Special as TargetSpecialWithDieRoll;
			if(_special.Dice > 0)
			{
				List<int> rolls = new List<int>(session.GetDiceRoll(_special.Dice));

				// Raw sum before any modification; it is used only for the first ShowDiceRoll, so
				// the player sees the unmodified result first.
				int expectedRollTotal = 0;
				for(int i = 0; i < _special.Dice; ++i)
				{
					expectedRollTotal += rolls[i];
				}

				_diceRoll = new List<int>(_special.Dice);
				TargetState modCard;
				// ModifyDiceRoll fills _diceRoll from rolls and returns the modifying card through
				// modCard. The loop below reads the first Dice entries of _diceRoll.
				bool modified = gameState.ModifyDiceRoll(_special.RollType, rolls, _diceRoll, out modCard);

				_diceRollTotal = 0;
				for(int i = 0; i < _special.Dice; ++i)
				{
					_diceRollTotal += _diceRoll[i];
				}

				ViewSequencer.Instance.EnqueueState(new ShowDiceRoll(gameState.ActiveCharacterId, _special.BaseAmount, _special.Dice, rolls, expectedRollTotal));
				GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, rolls);
				// When modified, the view order is raw roll, then the card that changed it, then
				// the modified roll.
				if(modified)
				{
					ViewSequencer.Instance.EnqueueState(new ShowDetailCard(modCard, true));
					ViewSequencer.Instance.EnqueueState(new ShowDiceRoll(gameState.ActiveCharacterId, _special.BaseAmount, _special.Dice, _diceRoll, _diceRollTotal));
				}

				// The prompt path returns before Finish; Finish and End then run in
				// HandleMessage(MollyTalentFired).
				if(!session.GameState.InShowdown && session.GameState.IsCharacterActive(CharacterId.MollyCarpenter) && gameState.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
				{
					PromptMolly();
					return;
				}
			}
			else
			{
				// With zero dice, Finish receives an empty roll and a total of 0.
				_diceRoll = new List<int>();
				_diceRollTotal = 0;
			}

			_special.Finish(_diceRoll, _diceRollTotal);
			End();
		}

		protected override void Restart()
		{
			RegisterHandlers(this);

			Session session = Session.Instance;
			GameState gameState = session.GameState;

			_special = gameState.BookDeck.Cards[_targetCardId].Special as TargetSpecialWithDieRoll;

			PromptMolly();
		}

		public override void EndGame()
		{
			// Only a node whose active player is remote ends here.
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				End();
			}
		}

		private void PromptMolly()
		{
			// Only the local active player sees the prompt; on other machines the node stays idle
			// until the MollyTalentFired message arrives.
			if(Session.Instance.ActivePlayerIsLocal)
			{
				Debug.LogFormat("Molly is active character. Prompting.");
				ViewSequencer.Instance.EnqueueState(new PromptTalentApprenticeWizard(_diceRoll, _special.RollType));
			}
			else
			{
				Debug.LogFormat("Molly is the active character, but is not local. Waiting.");
			}

		}

		public void HandleMessage(MollyTalentFired message)
		{
			// An empty Roll means the talent was declined and the current roll stands. Otherwise
			// it replaces the roll: for example [2, 5] replaced by [6, 5] gives a new total of 11.
			if(message.Roll.Count > 0)
			{
				Debug.LogFormat("Molly talent: roll count {0}", message.Roll.Count);
				GameState gameState = Session.Instance.GameState;
				GameLog.Instance.LogModifyDiceRoll(gameState.ActiveCharacterId, _diceRoll, message.Roll);

				_diceRoll = message.Roll;

				_diceRollTotal = 0;
				for(int i = 0; i < _special.Dice; ++i)
				{
					_diceRollTotal += _diceRoll[i];
				}

				PlayerActionHelper.MollyTalentFired(message);
				ViewSequencer.Instance.EnqueueState(new ShowDiceRoll(Session.Instance.GameState.ActiveCharacterId, _special.BaseAmount, _special.Dice, _diceRoll, _diceRollTotal));
			}
			else
			{
				Debug.LogFormat("Molly talent: roll skipped");
			}

			// Runs for both the accepted and the declined case, so the special is finished exactly
			// once on this path.
			_special.Finish(_diceRoll, _diceRollTotal);
			End();
		}
	}
}
