/*
 * Runs a character's special draw-and-play sequence. Start draws one card from the deck the
 * character owns, shows it arriving in hand and, on a local turn, auto-plays it. LockHandCard then
 * records the locked card and its roll outcome, optionally waits on Molly Carpenter's talent to
 * change that outcome, and Finish either prompts for a target, discards, or reports that targets
 * are out of reach. The node ends when a PlayHandCard variant arrives or Finish closes it. The
 * serialized fields hold just enough (deck, card, outcome, prompt flags) for Restart to rebuild
 * the current prompt; _actionCard and _waitState are rebuilt rather than saved.
 */
using System;
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Events;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayInnerDemon : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;
        /// <summary>
        /// Stays Undefined, with _actionCardId at -1, until LockHandCard records the locked card;
        /// Restart uses the -1 to tell that no card has been locked yet.
        /// </summary>
        [SerializeField] CharacterId _deckId = CharacterId.Undefined;
        [SerializeField] int _actionCardId = -1;
        /// <summary>
        /// Set by LockActionCard and possibly replaced by ModifyActionRoll after Molly's talent;
        /// Finish branches on it and Restart uses it to pick the remote wait message.
        /// </summary>
        [SerializeField] CardRollOutcome _outcome;
        /// <summary>
        /// Both flags record which prompt is open so Restart can raise it again; MollyTalentFired
        /// clears _promptingMolly, and _promptingTarget is never cleared because the node ends soon
        /// after targeting.
        /// </summary>
        [SerializeField] bool _promptingTarget;
        [SerializeField] bool _promptingMolly;

        /// <summary>
        /// Looked up from StaticData by deck and card id; it is not serialized, so Restart looks it
        /// up again from the saved ids.
        /// </summary>
        ActionCard _actionCard;

        /// <summary>
        /// Cached in Start and Restart; PromptMolly reads this cached flag, while most other
        /// methods query Session again.
        /// </summary>
        bool _isLocalTurn;
        /// <summary>
        /// The remote-turn wait view currently on screen; ReplaceWaitState keeps at most one
        /// tracked here at a time.
        /// </summary>
        ViewStateNode _waitState;

        public PlayInnerDemon(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            _isLocalTurn = Session.Instance.ActivePlayerIsLocal;

            var game = Session.Instance.GameState;

            var character = game.GetCharacterForId(_characterId);

            //! Stunt when applicable
            if (_characterId == CharacterId.ThomasRaith)
            {
                character.StuntUsed = true;
                ViewSequencer.Instance.EnqueueState(new FlipStuntCard(_characterId, true));
            }

            if (game.NumberOfPlayers == 2)
            {
                // In a two-player game the hand that is sorted and counted is that of the owning
                // player's first character, not necessarily _characterId's own.
                character = game.GetPlayerForCharacterId(_characterId).Characters[0];
            }

            PlayerCardId drawnCardId;

            int playerIdx;
            int characterIdx;
            // Finds which player and character slot holds the deck for _characterId; those indices
            // choose the pile the card is drawn from.
            game.FindOwnerOfDeck(_characterId, out playerIdx, out characterIdx);

            // When the helper returns false, the node queues AdvanceTurn and ends without logging
            // or showing any draw.
            var mustRefreshDiscards = PlayerActionHelper.EnsureDrawPileAndDrawCard(playerIdx, characterIdx, out drawnCardId);
            if (!mustRefreshDiscards)
            {
                PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
                End();
                return;
            }

            GameLog.Instance.LogDrawCards(_characterId, 1);

            PlayerCardId[] cardIds = new PlayerCardId[] { drawnCardId };

            // The hand is sorted before its count is passed to DrawCardsToHand.
            character.Hand.Sort();

            // The view takes the active player and character indices from game state, not the
            // owner indices found above.
            ViewSequencer.Instance.EnqueueState(new DrawCardsToHand(
            game.InProgress,
            game.ActivePlayerIdx,
            game.ActiveCharacterIdx,
            cardIds,
            character.Hand.Count)
            );

            // Local Turn only: Auto advance
            var cardId = drawnCardId.CardId;
            var deckIdx = drawnCardId.DeckId;
            // Only the local active player queues AutoPlayCard with the deck and card ids split
            // from drawnCardId; a remote turn waits for network messages instead.
            if (Session.Instance.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new AutoPlayCard(deckIdx, cardId, true));
            }
        }

        /// <summary>
        /// On a remote turn this closes the tracked wait view and ends the node; on a local turn it
        /// does nothing here.
        /// </summary>
        public override void EndGame()
        {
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

        /// <summary>
        /// Called when the node resumes from its serialized fields: it registers handlers again,
        /// recomputes _isLocalTurn, resolves the card again and reopens whichever prompt was open.
        /// </summary>
        protected override void Restart()
        {
            this.RegisterHandlers(this);

            _isLocalTurn = Session.Instance.ActivePlayerIsLocal;

            if (_actionCardId >= 0)
            {
                _actionCard = StaticData.CharacterDecks[(int)_deckId].Cards[_actionCardId];
            }

            // A target prompt takes precedence over a Molly prompt if both flags are set.
            if (_promptingTarget)
            {
                PromptTarget();
            }

            else if (_promptingMolly)
            {
                // The remote wait message depends on the saved outcome; any other outcome passes
                // null, so no new wait view is queued for a remote player.
                if (_outcome == CardRollOutcome.FateDebt)
                {
                    PromptMolly(new ShowSimpleMessage(false, PlayerActionHelper.GetAccidentalShowdownMessage()));
                }
                else if (_outcome == CardRollOutcome.NoTargets)
                {
                    PromptMolly(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
                }
                else
                {
                    PromptMolly(null);
                }

            }
        }

        /// <summary>
        /// Sets the flag first so Restart can reopen the prompt. A local player picks the target
        /// through the card's Special handler if it has one, otherwise through
        /// SelectActionCardTarget; a remote turn swaps in WaitForSelectAction. The choice comes
        /// back as one of the PlayHandCard messages.
        /// </summary>
        void PromptTarget()
        {
            _promptingTarget = true;

            if (Session.Instance.ActivePlayerIsLocal)
            {
                if (_actionCard.Special != null)
                {
                    _actionCard.Special.SelectTarget(
                        Session.Instance.GameState.ActivePlayerIdx,
                        _deckId,
                        _actionCardId,
                        true
                        );
                }
                else
                {
                    ViewSequencer.Instance.EnqueueState(new SelectActionCardTarget(
                        Session.Instance.GameState.ActivePlayerIdx,
                        _deckId,
                        _actionCardId,
                        true
                        ));
                }
            }
            else
            {
                ReplaceWaitState(new WaitForSelectAction(Session.Instance.GameState.ActivePlayerIdx));
            }
        }

        /// <summary>
        /// A local player gets the talent prompt for the locked card; on a remote turn a non-null
        /// waitState replaces the current wait view, and null leaves it as it is.
        /// </summary>
        void PromptMolly(ViewStateNode waitState)
        {
            _promptingMolly = true;

            if (_isLocalTurn)
            {
                ViewSequencer.Instance.EnqueueState(new PromptTalentApprenticeWizard(_actionCard));
            }
            else if (waitState != null)
            {
                ReplaceWaitState(waitState);
            }
        }

        /// <summary>
        /// The new view is queued before the old one is ended, and the field always points at the
        /// newest.
        /// </summary>
        void ReplaceWaitState(ViewStateNode newWaitState)
        {
            var oldWaitState = _waitState;
            _waitState = newWaitState;
            ViewSequencer.Instance.EnqueueState(newWaitState);
            if (oldWaitState != null)
            {
                oldWaitState.End();
            }
        }

        /// <summary>
        /// On a local turn this ends whatever view ViewSequencer is currently running (the open
        /// prompt); on a remote turn it ends only the tracked wait view.
        /// </summary>
        void KillWaitOrPromptState()
        {
            if (Session.Instance.ActivePlayerIsLocal)
            {
                Debug.LogFormat("Killing local turn view state");
                ViewSequencer.Instance.EndCurrentState();
            }
            else
            {
                Debug.LogFormat("Killing remote turn view state");
                if (_waitState != null)
                {
                    Debug.Log(StateName + ": killing wait state.");
                    _waitState.End();
                    _waitState = null;
                }
            }
        }

        public void HandleMessage(LockHandCard message)
        {
            var game = Session.Instance.GameState;

            // LockActionCard resolves the roll outcome; deck and card ids are saved alongside so
            // Restart can resolve the card again.
            _outcome = PlayerActionHelper.LockActionCard(message);

            _deckId = message.DeckId;
            _actionCardId = message.CardId;
            _actionCard = StaticData.CharacterDecks[(int)message.DeckId].Cards[message.CardId];

            // Only the local player is shown the roll of the card's modifiers.
            if (Session.Instance.ActivePlayerIsLocal)
            {
                if (_actionCard.FPDice == 0 || !message.IgnoreFate)
                {
                    ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(
                        message.DeckId, message.CardId, true, false
                        ));
                }
                else
                {
                    ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(
                        message.DeckId, message.CardId, true, false
                        ));
                }
            }

            //! Only bother with Molly when would have roll results
            if (_actionCard.RequiresDiceRolls
            && game.IsCharacterActive(CharacterId.MollyCarpenter)
            && game.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
            {
                // Past the Molly gate, only NoTargets with RangeDice above zero opens the Molly
                // prompt; for example NoTargets with RangeDice 0, Good or FateDebt all go straight
                // to Finish.
                switch (_outcome)
                {
                    case CardRollOutcome.FateDebt:
                        {
                            Finish();
                            break;
                        }
                    case CardRollOutcome.NoTargets:
                        {
                            //! Only prompt if there *were* targets in range
                            if (_actionCard.RangeDice > 0)
                            {
                                PromptMolly(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
                            }
                            else
                            {
                                Finish();
                            }
                            break;
                        }
                    case CardRollOutcome.Good:
                        {
                            Finish();
                            break;
                        }
                    default:
                        {
                            Finish();
                            break;
                        }
                }
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Routes on _outcome. Good leaves the node running until a target is played; NoTargets and
        /// FateDebt end it here.
        /// </summary>
        void Finish()
        {
            switch (_outcome)
            {
                case CardRollOutcome.Good:
                    {
                        PromptTarget();
                        break;
                    }
                case CardRollOutcome.NoTargets:
                    {
                        // A local player sees a 2-second delay, then the out-of-reach message only
                        // if the card has range dice, then the unreachable handling and an
                        // unfocus. A remote copy instead discards the card and queues AdvanceTurn
                        // itself.
                        if (Session.Instance.ActivePlayerIsLocal)
                        {
                            ViewSequencer.Instance.EnqueueState(new Delay(2.0f));

                            if (_actionCard.RangeDice > 0)
                            {
                                ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(true, "Play-No-Longer-Reachable"));
                            }

                            PlayerActionHelper.TargetsNoLongerReachable(_deckId, _actionCardId, true);
                            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
                        }
                        else
                        {
                            PlayerActionHelper.DiscardCard(_deckId, _actionCardId);
                            PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
                        }

                        End();

                        break;
                    }
                case CardRollOutcome.FateDebt:
                    {
                        // Fate debt discards the card on both local and remote copies and logs an
                        // error before ending.
                        if (Session.Instance.ActivePlayerIsLocal)
                        {
                            ViewSequencer.Instance.EnqueueState(new Delay(1.0f));

                            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
                        }

                        PlayerActionHelper.DiscardCard(_deckId, _actionCardId);
                        Debug.LogErrorFormat("PlayInnerDemon: outcome is fate debt?");
                        End();
                        break;
                    }
            }
        }

        public void HandleMessage(PlayHandCard message)
        {
            // Each PlayHandCard variant applies the play, closes the open prompt or wait view and
            // ends the node.
            PlayerActionHelper.PlayCard(message, false);

            //! Kill the wait state if this player is the active player
            KillWaitOrPromptState();

            End();
        }

        public void HandleMessage(PlayHandCardOnTargetAndAdjacent message)
        {
            PlayerActionHelper.PlayCard(message, false);

            //! Kill the wait state if this player is the active player
            KillWaitOrPromptState();

            End();
        }

        public void HandleMessage(PlayHandCardOnTargetsWithDamage message)
        {
            PlayerActionHelper.PlayCard(message, false);

            //! Kill the wait state if this player is the active player
            KillWaitOrPromptState();

            End();
        }


        ///!--- ABILITIES

        //? Talent
        //? Molly (talent)
        //? Approve
        public void HandleMessage(MollyTalentFired message)
        {
            var expectedActivePlayerIdx = Session.Instance.GameState.ActivePlayerIdx;

            // This check only logs a warning; the message is processed either way.
            if (message.PlayerIdx != expectedActivePlayerIdx && !_isLocalTurn && message.PlayerIdx == -1)
            {
                Debug.LogWarningFormat(
                    "Received {0} message from player {1} when active player is {2}",
                    message.MessageId,
                    message.PlayerIdx,
                    Session.Instance.GameState.ActivePlayerIdx);
            }

            // Cleared so that Restart does not reopen the Molly prompt.
            _promptingMolly = false;

            var game = Session.Instance.GameState;

            // A non-empty roll recomputes _outcome and applies the talent. An empty roll keeps the
            // earlier outcome. In both cases the local player is shown the roll view again, for
            // the card locked in game state.
            if (message.Roll.Count > 0)
            {
                _outcome = PlayerActionHelper.ModifyActionRoll(message.RollType, message.Roll);

                PlayerActionHelper.MollyTalentFired(message);

                if (_isLocalTurn)
                {
                    ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(
                        game.LockedActionCardDeckId, game.LockedActionCardId, false, true
                        ));
                }
            }
            else if (_isLocalTurn)
            {
                ViewSequencer.Instance.EnqueueState(new RollActionCardModifiers(
                    game.LockedActionCardDeckId, game.LockedActionCardId, false, true
                    ));
            }

            // Finish then acts on the possibly changed outcome, for example turning NoTargets into
            // Good and opening the target prompt.
            Finish();
        }

        //? Disapprove
        public void HandleMessage(MollyTalentRequested message)
        {
            var expectedActivePlayerIdx = Session.Instance.GameState.ActivePlayerIdx;

            if (message.PlayerIdx != expectedActivePlayerIdx && !_isLocalTurn && message.PlayerIdx == -1)
            {
                Debug.LogWarningFormat(
                    "Received {0} message from player {1} when active player is {2}",
                    message.MessageId,
                    message.PlayerIdx,
                    Session.Instance.GameState.ActivePlayerIdx);
            }

            if (message == null) throw new ArgumentNullException("message");
            // Reopens the Molly prompt; with null a remote player keeps the current wait view.
            PromptMolly(null);
        }
    }
}
