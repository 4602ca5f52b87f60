/*
 * Resolves an action card against a list of targets, built either from bare target ids or from
 * ready-made target and damage pairs. Start tells the two apart by whether _targetSpecs is null.
 * In the id path it computes each target's damage and builds the pairs itself. In the pairs path
 * it adjusts each given damage with ModifyTargetDamage and clamps it at zero. It then charges and
 * logs fate, discards the card, and resolves each target in turn. AfterUse runs once per target
 * after all effects, obstacle removal is staged for non-attack cards, and AdvanceTurn is enqueued
 * before the view state and the node end.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayActionCardOnTargets : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		[SerializeField]
		private int _actionId;

		/// <summary>
		/// Only the id constructor fills this list; the other leaves it null.
		/// </summary>
		[SerializeField]
		private List<int> _targetIds;

		[SerializeField]
		private bool _ignoreFate;

		/// <summary>
		/// Stays null after the id constructor, which is what makes Start build it from _targetIds.
		/// </summary>
		[SerializeField]
		private List<TargetAndDamage> _targetSpecs;

		public PlayActionCardOnTargets(CharacterId characterId, int actionId, List<int> targetIds, bool ignoreFate = false) {
			_characterId = characterId;
			_actionId = actionId;
			// Copies the list, so later changes to the caller's list do not reach this node.
			_targetIds = new List<int>(targetIds);
			_ignoreFate = ignoreFate;
			_stateName = "PlayActionCardOnTargets ("  + characterId + ": " + actionId + " on " + targetIds.Count + " targets)";
		}

		public PlayActionCardOnTargets(CharacterId characterId, int actionId, List<TargetAndDamage> targets, bool ignoreFate = false) {
			_characterId = characterId;
			_actionId = actionId;
			_targetSpecs = new List<TargetAndDamage>(targets);
			_ignoreFate = ignoreFate;
			_stateName = "PlayActionCardOnTargets ("  + characterId + ": " + actionId + " on " + targets.Count + " targets)";
		}

		private string _stateName = "PlayActionCardOnTargets";
		public override string StateName { get { return _stateName; } }

		public override void Start ()
		{
			GameState gameState = Session.Instance.GameState;
			BookDeck bookDeck = gameState.BookDeck;
			ActionCard actionCard = StaticData.CharacterDecks[(int) _characterId].Cards[_actionId];
			// Unlike the adjacent-target node, the card's action type decides here whether every
			// target is damaged or acted upon as a clue or obstacle.
			bool cardIsAttack = actionCard.Type == ActionType.Attack || actionCard.Type == ActionType.Investigate;
			int actionTargetDamage = 0;
			if (_targetSpecs == null) {
				_targetSpecs = new List<TargetAndDamage> (_targetIds.Count);
				// Tracks targets already shown, so a state returned for more than one id gets only
				// one detail card.
				List<int> alreadyShownTargetIds = new List<int> (1);
				for (int i = 0; i < _targetIds.Count; i++) {
					if (cardIsAttack) {
						TargetState targetState;
						actionTargetDamage = gameState.GetActionTargetDamage (_characterId, actionCard, bookDeck.Cards [_targetIds [i]], out targetState);
						if (targetState != null && !alreadyShownTargetIds.Contains (targetState.CardId)) {
							ViewSequencer.Instance.EnqueueState (new ShowDetailCard (targetState, true));
							alreadyShownTargetIds.Add (targetState.CardId);
						}
					}
					// Non-attack cards store 0. For attacks the value is the one just computed,
					// and the last one computed is what the notification below receives.
					_targetSpecs.Add (new TargetAndDamage { CardId = _targetIds [i], Damage = actionTargetDamage });
				}

				if (!Session.Instance.ActivePlayerIsLocal || AppManager.Instance.Options.ShowActionNotification || gameState.IsTutorial ) {
					// if the active player is the local one, then we want to show the notification if the options is set
					ViewSequencer.Instance.EnqueueState (new ShowActionCardPlay (_characterId, _actionId, _targetIds, actionTargetDamage));
				}
			} else {				
				for (int i = 0; i < _targetSpecs.Count; i++) {					
					// A modifier result below zero is raised to 0, e.g. 1 damage modified to -2 is
					// stored as 0, so DamageTarget never gets a negative amount.
					_targetSpecs [i].Damage = Mathf.Max ( gameState.ModifyTargetDamage (_characterId, actionCard , bookDeck.Cards [_targetSpecs [i].CardId] , _targetSpecs [i].Damage ) , 0);
				}
				// The pairs path shows the notification every time, without the option and
				// tutorial checks of the id path.
				ViewSequencer.Instance.EnqueueState (new ShowActionCardPlay (_characterId, _actionId, _targetSpecs));
			}
				
			// Logged as 0 when fate is ignored, so the log records the cost actually charged.
			int totalFateCost = _ignoreFate == true ? 0 : gameState.LockedActionCardTotalFateCost;

			if (_ignoreFate == false ) {
				gameState.AvailableFate -= totalFateCost ;
				gameState.SpentFate = Constants.TotalFate - gameState.AvailableFate;
				ViewSequencer.Instance.EnqueueState (new ShowFateChange (gameState.AvailableFate, false));			
			}

			GameLog.Instance.LogPlayCardCost(gameState.ActiveCharacterId, _characterId, _actionId, totalFateCost);
	
			if (Session.Instance.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
			}

			PlayerActionHelper.DiscardCard(_characterId, _actionId);

			// Each attacked target is looked up by id to get its current state before damage is
			// applied.
			for (int i = 0; i < _targetSpecs.Count; i++) {
				TargetAndDamage target = _targetSpecs [i];
				TargetCard targetCard = bookDeck.Cards [target.CardId];

				if (cardIsAttack) {
					int targetRowIndex;
					TargetRow targetRow;
					TargetState targetState = gameState.FindTargetCard (target.CardId, out targetRow, out targetRowIndex);
					PlayerActionHelper.DamageTarget (targetCard, targetState, target.Damage);

					GameLog.Instance.LogPlayCard(gameState.ActiveCharacterId, _characterId, _actionId, target.CardId, target.Damage);

					if (targetCard.Special != null) {
						targetCard.Special.OnAttack (target.Damage);
					}
				} else {
					// handles clues, obstacles
					GameLog.Instance.LogPlayCard(gameState.ActiveCharacterId, _characterId, _actionId, target.CardId, target.Damage);

					if (targetCard.Special != null) {
						targetCard.Special.ActedUponBy (actionCard);
					}
					// Obstacles are kept so AfterUse can still find them; they are staged for
					// removal after the AfterUse loop.
					if (targetCard.Type != TargetType.Obstacle) {
						PlayerActionHelper.RemoveTarget (targetCard);
					}
				}
			}

			// Runs only after every target has been resolved, so each call sees the board after
			// all damage and removals.
			if (actionCard.Special != null) {
				for (int i = 0; i < _targetSpecs.Count; i++) {
					TargetAndDamage target = _targetSpecs [i];
					TargetCard targetCard = bookDeck.Cards [target.CardId];
					int idx;
					TargetRow row;
					gameState.FindTargetCard (target.CardId, out row, out idx);
					actionCard.Special.AfterUse (new PlayerCardId(_characterId, _actionId), targetCard, row, idx);
				}
			}

			// Attack cards never reach this loop, so an obstacle hit by an attack card is not
			// staged for removal here.
			if (!cardIsAttack) {
				for (int i = 0; i < _targetSpecs.Count; i++) {
					TargetAndDamage target = _targetSpecs [i];
					TargetCard targetCard = bookDeck.Cards [target.CardId];
					if (targetCard.Type == TargetType.Obstacle) {						
						PlaySequencer.Instance.StageState (new RemoveTargetCard (targetCard.Id));					
					}
				}
			}
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			// Closes the current view state before the node itself ends.
			ViewSequencer.Instance.EndCurrentState();
			End();
		}
	}
}
