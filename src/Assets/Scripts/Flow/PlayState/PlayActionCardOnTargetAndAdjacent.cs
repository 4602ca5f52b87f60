/*
 * Resolves one action card against a primary target and a second target in a single synchronous
 * Start, then queues the turn advance. Primary damage is computed up front with
 * GetActionTargetDamage so that the detail card, the play notification and the damage applied
 * later all use the same number. After fate is charged and the card is discarded, each target is
 * resolved by its own type: Case and Foe targets take damage, and any other type is acted upon and
 * removed unless it is an obstacle. The action card's AfterUse then runs for both targets,
 * obstacle removal is staged, and AdvanceTurn is enqueued before End. The secondary target takes
 * the fixed _secondaryDamage passed in, not a computed value.
 */
using System;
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
	public class PlayActionCardOnTargetAndAdjacent : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		[SerializeField]
		private int _actionId;

		[SerializeField]
		private int _primaryTarget;

		[SerializeField]
		private int _secondaryTarget;

		[SerializeField]
		private int _secondaryDamage;

		[SerializeField]
		private bool _ignoreFate;

		/// <summary>
		/// Leaves _ignoreFate false, so this overload always charges fate.
		/// </summary>
		public PlayActionCardOnTargetAndAdjacent(
			CharacterId characterId,
			int actionId,
			int primaryTarget,
			int secondaryTarget,
			int secondaryDamage)
		{
			_characterId = characterId;
			_actionId = actionId;
			_primaryTarget = primaryTarget;
			_secondaryTarget = secondaryTarget;
			_secondaryDamage = secondaryDamage;
			_ignoreFate = false;
			// Carries the character, action and both target ids so the node can be told apart;
			// neither the damage nor the fate flag appears in it.
			_stateName = "PlayActionCardOnTargetAndAdjacent ("  + characterId + ": " + actionId + " on " + primaryTarget + " + " + secondaryTarget + ")";
		}

		public PlayActionCardOnTargetAndAdjacent(
			CharacterId characterId,
			int actionId,
			int primaryTarget,
			int secondaryTarget,
			int secondaryDamage,
			bool ignoreFate
		)
		{
			_characterId = characterId;
			_actionId = actionId;
			_primaryTarget = primaryTarget;
			_secondaryTarget = secondaryTarget;
			_secondaryDamage = secondaryDamage;
			_ignoreFate = ignoreFate;
			_stateName = "PlayActionCardOnTargetAndAdjacent ("  + characterId + ": " + actionId + " on " + primaryTarget + " + " + secondaryTarget + ")";
		}


		/// <summary>
		/// Both constructors overwrite this default, so it only remains if an instance is created
		/// without them.
		/// </summary>
		private string _stateName = "PlayActionCardOnTargetAndAdjacent";
		public override string StateName { get { return _stateName; } }

		public override void Start ()
		{
			GameState gameState = Session.Instance.GameState;
			BookDeck bookDeck = gameState.BookDeck;

			TargetCard primaryTargetCard = bookDeck.Cards[_primaryTarget];
			ActionCard actionCard = StaticData.CharacterDecks[(int) _characterId].Cards[_actionId];

			// The target's type, not the action card's type, picks the branch; every type other
			// than Case or Foe goes down the clue and obstacle path.
			bool primaryIsAttack = primaryTargetCard.Type == TargetType.Case || primaryTargetCard.Type == TargetType.Foe;
			int primaryActionDamage = 0;

			if (primaryIsAttack)
			{
				TargetState primaryTargetState;
				// The out state is only used for display here; when it is null no detail card is
				// queued.
				primaryActionDamage = gameState.GetActionTargetDamage(_characterId, actionCard, primaryTargetCard,
					out primaryTargetState);

				if (primaryTargetState != null)
				{
					ViewSequencer.Instance.EnqueueState(new ShowDetailCard(primaryTargetState, true));
				}

			}
			// A remote play is always announced, and a local one only when the option is set or in
			// the tutorial.
			if (! Session.Instance.ActivePlayerIsLocal || AppManager.Instance.Options.ShowActionNotification || gameState.IsTutorial) {
				ViewSequencer.Instance.EnqueueState (new ShowActionCardPlay (_characterId, _actionId, _primaryTarget, primaryActionDamage));
			}

			if (_ignoreFate == false) {
				// SpentFate is rebuilt from what remains rather than incremented: with a total of
				// 10 and 7 left after the cost, it becomes 3.
				gameState.AvailableFate -= gameState.LockedActionCardTotalFateCost;
				gameState.SpentFate = Constants.TotalFate - gameState.AvailableFate;

				ViewSequencer.Instance.EnqueueState (new ShowFateChange (gameState.AvailableFate, false));			
			}

			if (Session.Instance.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
			}

			PlayerActionHelper.DiscardCard(_characterId, _actionId);

			// add attack to attack stack, damage primary target if it's an attack
			if (primaryIsAttack) 
			{
				int primTargetRowIdx;
				TargetRow primTargetRow;
				TargetState primaryTargetState = gameState.FindTargetCard(_primaryTarget, out primTargetRow, out primTargetRowIdx);

				// Applies the damage worked out before fate and discard, so it matches the number
				// shown in the notification.
				PlayerActionHelper.DamageTarget(primaryTargetCard, primaryTargetState, primaryActionDamage);

				if (primaryTargetCard.Special != null)
				{
					primaryTargetCard.Special.OnAttack(primaryActionDamage);
				}

			}
			else {
				//handles clues, obstacles
				if (primaryTargetCard.Special != null) {
					primaryTargetCard.Special.ActedUponBy(actionCard);
				}

				// Obstacles stay in their row for now, so the AfterUse lookup below can still find
				// their row and index; their removal is staged at the end.
				if (primaryTargetCard.Type != TargetType.Obstacle) {
					PlayerActionHelper.RemoveTarget(primaryTargetCard);
				}
			}


			// The secondary target's own type chooses its branch, independently of whether the
			// primary was an attack.
			TargetCard secondaryTargetCard = bookDeck.Cards[_secondaryTarget];

			bool secondaryIsAttack = secondaryTargetCard.Type == TargetType.Case || secondaryTargetCard.Type == TargetType.Foe;

			if (secondaryIsAttack)
			{
				int targetRowIdx2;
				TargetRow targetRow2;
				TargetState secondaryTargetState = gameState.FindTargetCard(_secondaryTarget, out targetRow2, out targetRowIdx2);

				// The check uses the active character rather than _characterId, together with the
				// target's current damage. OnAttack below still receives _secondaryDamage whether
				// or not the damage was applied.
				if( gameState.CanTargetBeDamagedByEffect( secondaryTargetState, gameState.ActiveCharacterId, 
					secondaryTargetState.Damage, _secondaryDamage )) {
					PlayerActionHelper.DamageTarget (secondaryTargetCard, secondaryTargetState, _secondaryDamage);
				}

				if (secondaryTargetCard.Special != null)
				{
					secondaryTargetCard.Special.OnAttack(_secondaryDamage);
				}
			}
			else { 
				//handles clues, obstacles
				if (secondaryTargetCard.Special != null) {
					secondaryTargetCard.Special.ActedUponBy(actionCard);
				}

				if (secondaryTargetCard.Type != TargetType.Obstacle) {
					PlayerActionHelper.RemoveTarget(secondaryTargetCard);
				}
			}


			if (actionCard.Special != null)
			{
				int idx;
				TargetRow row;
				PlayerCardId playerCard = new PlayerCardId(_characterId, _actionId);

				// The row and index are looked up again after both effects have resolved, so
				// AfterUse sees positions as they stand now.
				gameState.FindTargetCard(_primaryTarget, out row, out idx);
				actionCard.Special.AfterUse(playerCard, primaryTargetCard, row, idx);

				gameState.FindTargetCard(_secondaryTarget, out row, out idx);
				actionCard.Special.AfterUse(playerCard, secondaryTargetCard, row, idx);
			}

			// Obstacles were skipped by RemoveTarget above; they are staged here only after
			// AfterUse has run for both targets.
			if (!primaryIsAttack && primaryTargetCard.Type == TargetType.Obstacle)
			{
				PlaySequencer.Instance.StageState(new RemoveTargetCard(primaryTargetCard.Id));
			}
			if (!secondaryIsAttack && secondaryTargetCard.Type == TargetType.Obstacle)
			{
				PlaySequencer.Instance.StageState(new RemoveTargetCard(secondaryTargetCard.Id));
			}
			// Enqueued last, after the obstacle removals have been staged.
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			End();
		}
	}
}
