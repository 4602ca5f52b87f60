/*
 * Drives one player's turn as a small state machine. Start prompts for an action; a LockHandCard
 * message locks and rolls an action card, and the roll outcome then leads to target selection, a
 * "no longer reachable" ending or an accidental showdown. For cards that roll dice, the
 * MollyCarpenter talent can step in between the roll and that result. The serialized prompt flags,
 * together with the locked deck and card ids, record which prompt is pending so Restart can
 * rebuild it. Local turns push interactive prompts onto the view sequencer, while remote turns
 * keep a single wait view in _waitState.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayerTurn : PlayStateNode
	{
		/// <summary>
		/// The name set here is a placeholder until Start or Restart replaces it through
		/// SetStateName.
		/// </summary>
		public PlayerTurn(int playerIdx)
		{
			_playerIdx = playerIdx;
			_stateName = "PlayerTurn (player " + playerIdx + ")";
		}

		public override string StateName
		{
			get
			{
				return this._stateName;
			}
		}

		private void SetStateName()
		{
			// Produces a name such as "PlayerTurn: <localized name> (LOCAL)" on the client that
			// owns the turn, and the same without the suffix elsewhere; _isLocalTurn must be set
			// first.
			CharacterDeck deck = StaticData.CharacterDecks[(int)Session.Instance.GameState.ActiveCharacterId];
			string nickname = MIMELIO.Core.LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
			this._stateName = "PlayerTurn: " + nickname + (this._isLocalTurn ? " (LOCAL)" : string.Empty);
		}

		public override void Start()
		{
			this.RegisterHandlers(this);
			this._isLocalTurn = Session.Instance.ActivePlayerIsLocal;
			this.SetStateName();
			this.PromptSelect();
		}

		/// <summary>
		/// Rebuilds the pending prompt from serialized fields. _actionCard is not serialized, so it
		/// is looked up again from _deckId and _cardId, where -1 means no card has been locked yet.
		/// </summary>
		protected override void Restart()
		{
			this.RegisterHandlers(this);
			Session session = Session.Instance;
			this._isLocalTurn = session.ActivePlayerIsLocal;
			this.SetStateName();
			if (this._cardId >= 0)
			{
				this._actionCard = StaticData.CharacterDecks[(int)this._deckId].Cards[this._cardId];
			}
			// The flags are checked in this order, so if more than one is set, selection wins over
			// target and target wins over the MollyCarpenter prompt.
			if (this._promptingSelect)
			{
				this.PromptSelect();
			}
			else if (this._promptingTarget)
			{
				this.PromptTarget();
			}
			else if (this._promptingMolly)
			{
				// The remote wait message follows the outcome already rolled: the showdown message
				// for FateDebt, the unreachable message for NoTargets, and no wait view otherwise.
				if (this._outcome == CardRollOutcome.FateDebt)
				{
					this.PromptMolly(new ShowSimpleMessage(false, PlayerActionHelper.GetAccidentalShowdownMessage()));
				}
				else if (this._outcome == CardRollOutcome.NoTargets)
				{
					this.PromptMolly(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
				}
				else
				{
					this.PromptMolly(null);
				}
			}
		}

		public override void EndGame()
		{
			// Only a remote turn ends itself here, after dropping its wait view; a local turn
			// keeps running.
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				if (this._waitState != null)
				{
					this._waitState.End();
					this._waitState = null;
				}
				base.End();
			}
		}

		private void PromptSelect()
		{
			int playerIdx = Session.Instance.GameState.ActivePlayerIdx;
			this._promptingSelect = true;
			if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EnqueueState(new SelectAction(playerIdx));
			}
			else
			{
				this.ReplaceWaitState(new WaitForSelectAction(playerIdx));
			}
		}

		private void PromptTarget()
		{
			this._promptingTarget = true;
			if (this._isLocalTurn)
			{
				// Cards with a Special hand target selection to it; all other cards use the
				// generic SelectActionCardTarget prompt.
				if (this._actionCard.Special != null)
				{
					this._actionCard.Special.SelectTarget(this._playerIdx, this._deckId, this._cardId, false);
				}
				else
				{
					ViewSequencer.Instance.EnqueueState(new SelectActionCardTarget(this._playerIdx, this._deckId, this._cardId, false));
				}
			}
			else
			{
				this.ReplaceWaitState(new WaitForSelectAction(Session.Instance.GameState.ActivePlayerIdx));
			}
		}

		private void PromptMolly(ViewStateNode waitState)
		{
			this._promptingMolly = true;
			// A remote client given a null waitState keeps whatever wait view it already shows.
			if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EnqueueState(new PromptTalentApprenticeWizard(this._actionCard));
			}
			else if (waitState != null)
			{
				this.ReplaceWaitState(waitState);
			}
		}

		/// <summary>
		/// The new view is enqueued before the old one is ended, and _waitState then refers to the
		/// new one.
		/// </summary>
		private void ReplaceWaitState(ViewStateNode newWaitState)
		{
			ViewStateNode oldWaitState = this._waitState;
			this._waitState = newWaitState;
			ViewSequencer.Instance.EnqueueState(newWaitState);
			if (oldWaitState != null)
			{
				oldWaitState.End();
			}
		}

		/// <summary>
		/// Local turns end the view sequencer's current state, whatever it is; remote turns end
		/// only the tracked wait view and clear the field.
		/// </summary>
		private void KillWaitOrPromptState()
		{
			if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EndCurrentState();
			}
			else if (this._waitState != null)
			{
				this._waitState.End();
				this._waitState = null;
			}
		}

		public void HandleMessage(LockHandCard message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			this._promptingSelect = false;
			// LockActionCard returns the roll outcome that drives everything below; the deck and
			// card ids are stored so Restart can recover the card.
			this._outcome = PlayerActionHelper.LockActionCard(message);
			this._deckId = message.DeckId;
			this._cardId = message.CardId;
			this._actionCard = StaticData.CharacterDecks[(int)message.DeckId].Cards[message.CardId];
			GameState gameState = Session.Instance.GameState;
			if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(this._deckId, this._cardId, false, false));
			}
			// The MollyCarpenter talent is offered only for cards that roll dice, when that
			// character is in play with its talent ready, and only when the failed roll involved
			// the matching dice: FP dice for FateDebt, range dice for NoTargets. Example: a
			// NoTargets result on a card with RangeDice 0 goes straight to Finish.
			if (this._actionCard.RequiresDiceRolls && gameState.IsCharacterActive(CharacterId.MollyCarpenter) && gameState.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
			{
				switch (this._outcome)
				{
					case CardRollOutcome.FateDebt:
						if (this._actionCard.FPDice > 0)
						{
							this.PromptMolly(new ShowSimpleMessage(false, PlayerActionHelper.GetAccidentalShowdownMessage()));
						}
						else
						{
							this.Finish();
						}
						break;
					case CardRollOutcome.NoTargets:
						if (this._actionCard.RangeDice > 0)
						{
							this.PromptMolly(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
						}
						else
						{
							this.Finish();
						}
						break;
					case CardRollOutcome.Good:
						this.Finish();
						break;
					default:
						this.Finish();
						break;
				}
			}
			else
			{
				this.Finish();
			}
			// The selection prompt or wait view is ended only after the next prompts have been
			// queued.
			this.KillWaitOrPromptState();
		}

		/// <summary>
		/// Acts on _outcome. Good moves on to target selection and keeps the node alive; NoTargets
		/// releases the card through TargetsNoLongerReachable and ends the node; FateDebt queues
		/// BeginShowdown and ends the node. Any other outcome does nothing here.
		/// </summary>
		private void Finish()
		{
			switch (this._outcome)
			{
				case CardRollOutcome.Good:
					this.PromptTarget();
					break;
				case CardRollOutcome.NoTargets:
					if (this._isLocalTurn)
					{
						// The local client pauses one second before the message and unfocuses the
						// hand card after it; remote clients show only the message.
						ViewSequencer.Instance.EnqueueState(new Delay(1f));
						ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
						ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
					}
					else
					{
						ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
					}
					PlayerActionHelper.TargetsNoLongerReachable(this._deckId, this._cardId, false);
					base.End();
					break;
				case CardRollOutcome.FateDebt:
					if (this._isLocalTurn)
					{
						ViewSequencer.Instance.EnqueueState(new Delay(1f));
						ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(false, PlayerActionHelper.GetAccidentalShowdownMessage()));
						ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
					}
					else
					{
						ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(false, PlayerActionHelper.GetAccidentalShowdownMessage()));
					}
					PlaySequencer.Instance.EnqueueState(new BeginShowdown());
					base.End();
					break;
			}
		}

		public void HandleMessage(DiscardHandCard message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			PlayerActionHelper.DiscardForFate(message);
			this.KillWaitOrPromptState();
			base.End();
		}

		public void HandleMessage(PlayHandCard message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			GameState gameState = Session.Instance.GameState;
			// The card is locked here only when it is not already the locked card, for example
			// when a play arrives without an earlier LockHandCard; otherwise the earlier lock and
			// its outcome are kept.
			if (!gameState.ActionCardLocked || message.CharacterId != gameState.LockedActionCardDeckId || message.ActionId != gameState.LockedActionCardId)
			{
				this._outcome = PlayerActionHelper.LockActionCard(message.CharacterId, message.ActionId, false);
			}
			PlayerActionHelper.PlayCard(message, false);
			this.KillWaitOrPromptState();
			base.End();
		}

		public void HandleMessage(PlayHandCardOnTargetAndAdjacent message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			GameState gameState = Session.Instance.GameState;
			if (!gameState.ActionCardLocked || message.CharacterId != gameState.LockedActionCardDeckId || message.ActionId != gameState.LockedActionCardId)
			{
				this._outcome = PlayerActionHelper.LockActionCard(message.CharacterId, message.ActionId, false);
			}
			PlayerActionHelper.PlayCard(message, false);
			this.KillWaitOrPromptState();
			base.End();
		}

		public void HandleMessage(PlayHandCardOnTargetsWithDamage message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			GameState gameState = Session.Instance.GameState;
			if (!gameState.ActionCardLocked || message.CharacterId != gameState.LockedActionCardDeckId || message.ActionId != gameState.LockedActionCardId)
			{
				this._outcome = PlayerActionHelper.LockActionCard(message.CharacterId, message.ActionId, false);
			}
			PlayerActionHelper.PlayCard(message, false);
			this.KillWaitOrPromptState();
			base.End();
		}

		public void HandleMessage(UseStunt message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			this._promptingSelect = false;
			// A true result ends the turn node; false leaves it open and, on the local client,
			// queues a fresh SelectAction so the player can choose again.
			if (PlayerActionHelper.UseStunt(message))
			{
				base.End();
				this.KillWaitOrPromptState();
			}
			else if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EnqueueState(new SelectAction(Session.Instance.GameState.ActivePlayerIdx));
				this.KillWaitOrPromptState();
			}
		}

		public void HandleMessage(Passed message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			this._promptingSelect = false;
			PlayerActionHelper.Passed(message);
			this.KillWaitOrPromptState();
			base.End();
		}

		public void HandleMessage(MichaelTalentFired message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			PlayerActionHelper.MichaelTalentFired();
		}

		public void HandleMessage(MollyTalentFired message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			this._promptingMolly = false;
			GameState gameState = Session.Instance.GameState;
			// With an empty Roll the outcome stays as first rolled; only a non-empty Roll can
			// change _outcome before Finish acts on it.
			if (message.Roll.Count > 0)
			{
				this._outcome = PlayerActionHelper.ModifyActionRoll(message.RollType, message.Roll);
				PlayerActionHelper.MollyTalentFired(message);
				if (this._isLocalTurn)
				{
					ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(gameState.LockedActionCardDeckId, gameState.LockedActionCardId, false, true));
				}
			}
			else if (this._isLocalTurn)
			{
				ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(gameState.LockedActionCardDeckId, gameState.LockedActionCardId, false, true));
			}
			this.Finish();
		}

		public void HandleMessage(MollyTalentRequested message)
		{
			if (message.PlayerIdx != Session.Instance.GameState.ActivePlayerIdx && !this._isLocalTurn && message.PlayerIdx == -1)
			{
				Debug.LogWarningFormat("Received {0} message from player {1} when active player is {2}", new object[]{message.MessageId, message.PlayerIdx, Session.Instance.GameState.ActivePlayerIdx});
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			this.PromptMolly(null);
		}

		public void HandleMessage(PollEnterShowdown message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			this.KillWaitOrPromptState();
			PlaySequencer.Instance.EnqueueState(new EnterShowdownPoll());
			base.End();
		}

		public void HandleMessage(StartShowdown message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			this.KillWaitOrPromptState();
			Debug.Log("START SHOWDOWN");
			PlaySequencer.Instance.EnqueueState(new BeginShowdown());
			base.End();
		}

		[SerializeField]
		private int _playerIdx;

		/// <summary>
		/// CharacterId.Undefined and -1 mark that no action card has been locked this turn; Restart
		/// checks _cardId &gt;= 0.
		/// </summary>
		[SerializeField]
		private CharacterId _deckId = CharacterId.Undefined;

		[SerializeField]
		private int _cardId = -1;

		[SerializeField]
		private CardRollOutcome _outcome;

		/// <summary>
		/// These flags are serialized so Restart can rebuild the matching prompt; LockHandCard,
		/// UseStunt and Passed clear _promptingSelect, and MollyTalentFired clears _promptingMolly.
		/// </summary>
		[SerializeField]
		private bool _promptingSelect;

		[SerializeField]
		private bool _promptingTarget;

		[SerializeField]
		private bool _promptingMolly;

		/// <summary>
		/// Not serialized; Restart restores it from _deckId and _cardId.
		/// </summary>
		private ActionCard _actionCard;

		private bool _isLocalTurn;

		/// <summary>
		/// Used only on remote turns, for the view that tells this client to wait.
		/// </summary>
		private ViewStateNode _waitState;

		private string _stateName = "LocalTurn";
	}
}
