// What an ActAfter* action card special does after the action: rolls its dice, then collects that much fate, draws that many cards, or deals that many hits to a chosen foe / clues to a chosen case.
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	/// <summary>
	/// Holds a single ActAfter special. Fate and card draws are staged and the node ends straight
	/// away. Hits and clues keep the node current until a TargetSelected message names the foe or
	/// case.
	/// </summary>
	[System.Serializable]
	public class ActAfter : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		[SerializeField]
		private SpecialAction _action;

		[SerializeField]
		private int _amount;

		[SerializeField]
		private int _dice;

		/// <summary>
		/// -1 until Start works out the total. It is serialized so Restart can prompt again with
		/// the same total instead of rolling a second time.
		/// </summary>
		[SerializeField]
		private int _total = -1;

		/// <summary>
		/// Not serialized. It is set only while waiting for a remote player's choice, so it can be
		/// closed when that choice or the end of the game arrives.
		/// </summary>
		private ViewStateNode _waitState;

		public ActAfter(CharacterId characterId, SpecialAction action, int amount, int dice)
		{
			_characterId = characterId;
			_action = action;
			_amount = amount;
			_dice = dice;
		}

		public override void Start()
		{
			RegisterHandlers(this);
			// For example, an amount of 1 with two dice rolling +1 and 0 gives a total of 2.
			_total = _amount + RollDice();

			switch (_action)
			{
				case SpecialAction.CollectFPs:
					StageState(new AdjustAvailableFate(_total));
					End();
					break;

				case SpecialAction.DrawCards:
					StageState(new DrawCards(_characterId, _total));
					End();
					break;

				case SpecialAction.AddHits:
				case SpecialAction.AddClues:
					// With a total of zero or less, or no foe or case that can take it, the node
					// ends with no effect and nobody is prompted.
					if (_total > 0 && ValidTargetsRemaining())
					{
						PromptForTarget();
					}
					else
					{
						End();
					}
					break;
			}
		}

		protected override void Restart()
		{
			RegisterHandlers(this);
			PromptForTarget();
		}

		public override void EndGame()
		{
			// Only a remote player's pending choice is abandoned here. A local prompt is left
			// alone.
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				if (_waitState != null)
				{
					_waitState.End();
					_waitState = null;
				}
				End();
			}
		}

		public void HandleMessage(TargetSelected message)
		{
			if (_waitState != null)
			{
				_waitState.End();
				_waitState = null;
			}
			// ApplyEffectDamage checks the target again when it runs, so a target that is gone by
			// then takes nothing.
			StageState(new ApplyEffectDamage(message.TargetId, _total));
			End();
		}

		private TargetType TargetType
		{
			get { return _action == SpecialAction.AddHits ? TargetType.Foe : TargetType.Case; }
		}

		// Rolls the special's dice (with any dice-replacing card applied), shows the roll and returns its total.
		private int RollDice()
		{
			// With no dice, nothing is shown or logged and the total is just _amount.
			if (_dice <= 0)
			{
				return 0;
			}

			Session session = Session.Instance;
			GameState gameState = session.GameState;
			List<int> roll = session.GetDiceRoll(_dice);
			int rollTotal = Sum(roll);
			ViewSequencer.Instance.EnqueueState(new ShowDiceRoll(_characterId, _amount, _dice, roll, rollTotal));
			GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, roll);

			// Dice for CollectFPs count as a fate roll for dice-replacing cards, and the others
			// count as a damage roll.
			DiceRollType rollType = _action == SpecialAction.CollectFPs ? DiceRollType.Fate : DiceRollType.Damage;
			List<int> modifiedRoll = new List<int>(_dice);
			TargetState modifier;
			// When a card replaces dice, that card is shown and then the new roll, and the new
			// roll's sum replaces the first one.
			if (gameState.ModifyDiceRoll(rollType, roll, modifiedRoll, out modifier))
			{
				rollTotal = Sum(modifiedRoll);
				GameLog.Instance.LogModifyDiceRoll(gameState.ActiveCharacterId, roll, modifiedRoll);
				ViewSequencer.Instance.EnqueueState(new ShowDetailCard(modifier, true));
				ViewSequencer.Instance.EnqueueState(new ShowDiceRoll(_characterId, _amount, _dice, modifiedRoll, rollTotal));
			}
			return rollTotal;
		}

		private static int Sum(List<int> roll)
		{
			int total = 0;
			for (int i = 0; i < roll.Count; ++i)
			{
				total += roll[i];
			}
			return total;
		}

		private void PromptForTarget()
		{
			Session session = Session.Instance;
			if (session.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new PromptPickTargetForDamage(TargetType, _total));
			}
			else
			{
				_waitState = new WaitWithMessage("Play-Wait-Select-Target", session.GameState.ActiveCharacterId);
				ViewSequencer.Instance.EnqueueState(_waitState);
			}
		}

		private bool ValidTargetsRemaining()
		{
			GameState gameState = Session.Instance.GameState;
			for (int row = 0; row < Constants.TargetRows; ++row)
			{
				for (int slot = 0; slot < GameState.MaxTargetSlots; ++slot)
				{
					TargetState targetState = gameState.GetTargetState(row, slot);
					if (targetState != null
						&& !targetState.Inactive
						&& gameState.BookDeck.Cards[targetState.CardId].Type == TargetType
						&& gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, _total))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
