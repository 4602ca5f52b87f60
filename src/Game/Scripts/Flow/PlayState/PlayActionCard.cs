/*
 * Resolves a played action card, either against one chosen target card or against every reachable
 * card in that target's row. Both versions follow the same order: compute damage and its side
 * effects, show the play, charge the locked fate cost unless waived, log, discard the action card,
 * then damage cases and foes or act on the rest. After that they run the action card's AfterUse
 * hook, stage obstacle removal, and queue AdvanceTurn. The chosen target card's type alone decides
 * whether the play damages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class PlayActionCard: PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;
		[SerializeField]
		private int _actionId;
		[SerializeField]
		private int _targetId;
		[SerializeField]
		private bool _ignoreFate;

		private string _stateName = "PlayActionCard";

		public PlayActionCard(CharacterId characterId, int actionId, int targetId)
		{
			_characterId = characterId;
			_actionId = actionId;
			_targetId = targetId;
			_ignoreFate = false;

			_stateName = "PlayActionCard (" + characterId.ToString() + ": " + actionId + " on " + targetId + ")";
		}

		public PlayActionCard(CharacterId characterId, int actionId, int targetId, bool ignoreFate)
		{
			_characterId = characterId;
			_actionId = actionId;
			_targetId = targetId;
			_ignoreFate = ignoreFate;

			_stateName = "PlayActionCard (" + characterId.ToString() + ": " + actionId + " on " + targetId + ")";
		}

		public override string StateName { get { return _stateName; } }

		public override void Start ()
		{
			GameState state = Session.Instance.GameState;
			BookDeck book = state.BookDeck;
			TargetCard card = book.Cards[_targetId];
			ActionCard actionCard = StaticData.CharacterDecks[(int)_characterId].Cards[_actionId];

			int slot;
			TargetRow targetRow;
			TargetState cardState = state.FindTargetCard(_targetId, out targetRow, out slot);

			// Calculate damage first as it might have side effects (ie. Gabriel redirects to Player)
			bool damageTarget = card.Type == TargetType.Case || card.Type == TargetType.Foe;
			int damage = 0;
			if(damageTarget)
			{
				TargetState damageState;
				damage = state.GetActionTargetDamage(_characterId, actionCard, card, out damageState);
				if(damageState != null)
					ViewSequencer.Instance.EnqueueState(new ShowDetailCard(damageState, true));
			}

			// Modify damage with late modifiers - it's too early to do this in the calcuate, as it will mess up 'secondary' effects
			if(actionCard.Special != null)
				damage = actionCard.Special.LateModifyDamage(_characterId, _actionId, _targetId, damage);

			// The play notification is always shown for a remote player's play and in the
			// tutorial; for the local player it is shown only when the option is on.
			if(!Session.Instance.ActivePlayerIsLocal || Core.AppManager.Instance.Options.ShowActionNotification || state.IsTutorial)
				ViewSequencer.Instance.EnqueueState(new ShowActionCardPlay(_characterId, _actionId, _targetId, damage));

			// remove FateCost from PouchFate
			int fateCost = 0;
			if (!_ignoreFate)
			{
				// SpentFate is rebuilt from what remains. For example, 7 available and a cost of 2
				// leave 5 available and TotalFate - 5 spent. When fate is ignored, the cost is
				// logged as 0.
				fateCost = state.LockedActionCardTotalFateCost;
				state.AvailableFate -= fateCost;
				state.SpentFate = Constants.TotalFate - state.AvailableFate;
				ViewSequencer.Instance.EnqueueState(new ShowFateChange(state.AvailableFate, false));
			}

			GameLog.Instance.LogPlayCardCost(state.ActiveCharacterId, _characterId, _actionId, fateCost);
			GameLog.Instance.LogPlayCard(state.ActiveCharacterId, _characterId, _actionId, _targetId, damage);

			if(Session.Instance.ActivePlayerIsLocal)
				ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());

			// The action card is discarded before the target is damaged or removed.
			PlayerActionHelper.DiscardCard(_characterId, _actionId);

			if(damageTarget)
			{
				// cardState is the state returned by FindTargetCard, and OnAttack receives the
				// damage after the late modifiers.
				PlayerActionHelper.DamageTarget(card, cardState, damage);
				if(card.Special != null)
					card.Special.OnAttack(damage);
			}
			else
			{
				// Investigate / Survey
				if(card.Special != null)
					card.Special.ActedUponBy(actionCard);

				// Non-obstacle targets are removed here, while obstacles stay in play until after
				// the AfterUse hook.
				if(card.Type != TargetType.Obstacle)
					PlayerActionHelper.RemoveTarget(card);
			}

			// Let the card do something after the action is taken
			if(actionCard.Special != null)
				actionCard.Special.AfterUse(new PlayerCardId(_characterId, _actionId), card, targetRow, slot);

			// Our cards should be removed only after we've played the card so we don't kill an ActionCardSpecial targeted at the card
			if(!damageTarget)
			{
				if(card.Type == TargetType.Obstacle)
				{
					// NOTE: Obstacle remove animations are playe here rather than in RemoveTargetCard Action, this works around some ordering issues with death sounds
					PlaySequencer.Instance.StageState(new RemoveTargetCard(card.Id));
				}
			}

			// Move to next turn.
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());

			End();
		}
	}


	/// <summary>
	/// Applies one action card to every reachable, unblocked, active card in the chosen target's
	/// row, computing damage separately for each damaged card.
	/// </summary>
	[System.Serializable]
	public class PlayActionCardOnRow : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;
		[SerializeField]
		private int _actionId;
		[SerializeField]
		private int _targetId;
		[SerializeField]
		private bool _ignoreFate;

		private string _stateName = "PlayActionCardOnRow";

		public PlayActionCardOnRow(CharacterId characterId, int actionId, int targetId)
		{
			_characterId = characterId;
			_actionId = actionId;
			_targetId = targetId;
			_ignoreFate = false;

			_stateName = "PlayActionCardOnRow (" + characterId.ToString() + ": " + actionId + " on " + targetId + ")";
		}

		public PlayActionCardOnRow(CharacterId characterId, int actionId, int targetId, bool ignoreFate)
		{
			_characterId = characterId;
			_actionId = actionId;
			_targetId = targetId;
			_ignoreFate = ignoreFate;

			_stateName = "PlayActionCardOnRow (" + characterId.ToString() + ": " + actionId + " on " + targetId + ")";
		}

		public override string StateName { get { return _stateName; } }

		public override void Start ()
		{
			GameState state = Session.Instance.GameState;
			BookDeck book = state.BookDeck;
			TargetCard card = book.Cards[_targetId];
			ActionCard actionCard = StaticData.CharacterDecks[(int)_characterId].Cards[_actionId];

			int slot;
			TargetRow targetRow;
			// Only the row and slot are used: they choose the row to sweep and are passed to the
			// AfterUse hook.
			state.FindTargetCard(_targetId, out targetRow, out slot);

			// Calculate damage first as it might have side effects (ie. Gabriel redirects to Player)
			bool damageTarget = card.Type == TargetType.Case || card.Type == TargetType.Foe;
			int damage = 0;
			if (damageTarget)
			{
				TargetState damageState;
				// This row-wide figure is the one shown in the notification and logged for
				// non-damaging plays. Each damaged card later gets its own figure from
				// GetActionRowTargetDamage.
				damage = state.GetActionRowDamage(actionCard, out damageState);
				if (damageState != null)
					ViewSequencer.Instance.EnqueueState(new ShowDetailCard(damageState, true));
			}

			// By default, 6 slots are in reach. An ActionRangeLimiter obstacle replaces this with
			// its own Range when its action type equals the card's type, or is a combined type
			// covering it.
			int range = 6;
			ActionRangeLimiter actionRangeLimiter;
			if (state.FindObstacle<ActionRangeLimiter>(out actionRangeLimiter))
			{
				if (actionRangeLimiter.ActionType == actionCard.Type
					|| ((actionRangeLimiter.ActionType == ActionType.AttackOrInvestigate) && ((actionCard.Type == ActionType.Attack) || (actionCard.Type == ActionType.Investigate)))
					|| ((actionRangeLimiter.ActionType == ActionType.OvercomeOrTakeAdvantage) && ((actionCard.Type == ActionType.Overcome) || (actionCard.Type == ActionType.TakeAdvantage))))
				{
					range = actionRangeLimiter.Range;
				}
			}

			bool usedMichaelTalent = false;
			bool michaelAvailable = state.IsCharacterActive(CharacterId.MichaelCarpenter) && state.TalentForCharacterIsReady(CharacterId.MichaelCarpenter);

			List<int> viableTargets = new List<int>();

			for (int ii = 0; ii < GameState.MaxTargetSlots; ii++)
			{
				// Empty, inactive and blocked slots are skipped before the range check, so they
				// never stop the sweep.
				TargetState targetCard = state.GetTargetState(targetRow, ii);
				if (targetCard == null || targetCard.Inactive)
					continue;

				bool blocked = !state.CanTargetBeActedOnBy(targetCard, _characterId, actionCard, targetCard.Damage);
				if (blocked)
					continue;

				// Past the range, a ready MichaelCarpenter talent adds two more slots; otherwise,
				// the first active unblocked card at or beyond the reach ends the scan. For
				// example, with range 3 and the talent ready, slots 0 to 4 can be taken and a card
				// in slot 5 stops the loop.
				if (ii >= range)
				{
					// Would this be usable by the Michael talent?
					if (michaelAvailable && (ii < (range + 2)))
					{
						usedMichaelTalent = true;
					}
					else
					{
						break;
					}
				}

				viableTargets.Add(targetCard.CardId);
			}

			// The talent is spent once, however many extra slots it covered, and only if it is
			// still ready. The armed icon is cleared only for the local player.
			if (usedMichaelTalent)
			{
				Character player = Session.Instance.GameState.GetCharacterForId(CharacterId.MichaelCarpenter);
				if (player.TalentReady == true)
				{
					player.TalentReady = false;
					ViewSequencer.Instance.EnqueueState(new FlipTalentCard(CharacterId.MichaelCarpenter, false));

					if (Session.Instance.ActivePlayerIsLocal)
						ViewSequencer.Instance.EnqueueState(new EnableTalentArmedIcon(CharacterId.MichaelCarpenter, false));
				}
			}

			if (!Session.Instance.ActivePlayerIsLocal || Core.AppManager.Instance.Options.ShowActionNotification || state.IsTutorial)
				ViewSequencer.Instance.EnqueueState(new ShowActionCardPlay(_characterId, _actionId, targetRow, viableTargets, damage));

			// remove FateCost from PouchFate
			int fateCost = 0;
			// Same fate charge as the single-target play, taken and logged once for the whole row.
			if (!_ignoreFate)
			{
				fateCost = state.LockedActionCardTotalFateCost;
			state.AvailableFate -= fateCost;
			state.SpentFate = Constants.TotalFate - state.AvailableFate;
			ViewSequencer.Instance.EnqueueState(new ShowFateChange(state.AvailableFate, false));
			}

			GameLog.Instance.LogPlayCardCost(state.ActiveCharacterId, _characterId, _actionId, fateCost);

			if (Session.Instance.ActivePlayerIsLocal)
				ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());

			PlayerActionHelper.DiscardCard(_characterId, _actionId);

			for (int ii = 0; ii < viableTargets.Count; ii++)
			{
				int targetId = viableTargets[ii];
				TargetCard target = state.BookDeck.Cards[targetId];

				// This uses the chosen card's type, so every viable target is either damaged or
				// acted on according to it. Each damaged card gets its own damage figure and log
				// entry.
				if (damageTarget)
				{
					TargetState targetCardState;
					int targetDamage = state.GetActionRowTargetDamage(_characterId, actionCard, target, out targetCardState);
					TargetState targetCard = state.FindTargetState(targetId);
					PlayerActionHelper.DamageTarget(target, targetCard, targetDamage);

					GameLog.Instance.LogPlayCard(state.ActiveCharacterId, _characterId, _actionId, targetId, targetDamage);

					if (target.Special != null)
						target.Special.OnAttack(targetDamage);
				}
				else
				{
					GameLog.Instance.LogPlayCard(state.ActiveCharacterId, _characterId, _actionId, targetId, damage);

					// Investigate / Survey
					if (target.Special != null)
						target.Special.ActedUponBy(actionCard);

					if (target.Type != TargetType.Obstacle)
					{
						Debug.LogFormat("Prep remove non-obstacle target card {0}", target.Id);
						PlayerActionHelper.RemoveTarget(target);
					}
				}
			}

			// Let the card do something after the action is taken
			if (actionCard.Special != null)
				actionCard.Special.AfterUse(new PlayerCardId(_characterId, _actionId), card, targetRow, slot);

			// Our cards should be removed only after we've played the card so we don't kill an ActionCardSpecial targeted at the card
			for (int ii = 0; ii < viableTargets.Count; ii++)
			{
				int targetId = viableTargets[ii];
				TargetCard target = state.BookDeck.Cards[targetId];

				// This second pass stages obstacle removal only after AfterUse has run, as the
				// single-target play does.
				if (!damageTarget)
				{
					if (target.Type == TargetType.Obstacle)
					{
						// NOTE: Obstacle remove animations are playe here rather than in RemoveTargetCard Action, this works around some ordering issues with death sounds
						PlaySequencer.Instance.StageState(new RemoveTargetCard(target.Id));
					}
				}
			}


			// Move to next turn.
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());

			End();
		}
	}
}
