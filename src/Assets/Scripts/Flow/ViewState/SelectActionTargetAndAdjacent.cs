/*
 * Runs the view step for an action card that hits a primary target and may also hit one card next
 * to it in the same row. The first pick fixes the primary and its row and slot, and IsValidTarget
 * then accepts only the neighbouring slots. If no neighbour qualifies, the card plays on the
 * primary alone. If exactly one qualifies and skipping is off, that neighbour is chosen
 * automatically. Otherwise the player is prompted for a second pick or may skip. Picking the
 * primary again resets to the first step, and Finish broadcasts PlayHandCardOnTargetAndAdjacent
 * with one or two targets.
 */
using System;
using System.Collections.Generic;

using MIMELIO.Clips;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class SelectActionTargetAndAdjacent : ViewStateNode
    {
        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly int _cardId;
        private readonly int _damage;
        private readonly bool _canSkipAdjacent;
        private readonly ActionCard _card;
        private readonly TargetType _targetType;
        /// <summary>
        /// Row and slot of the primary target, set on the first pick. IsValidTarget measures
        /// adjacency from them.
        /// </summary>
        private TargetRow _firstCardRow;
        private int _firstCardSlot;
        private bool _ignoreFateCost;
        private bool _hasFate; // whether action has sufficient fate

        /// <summary>
        /// -1 means no primary has been picked yet. Cleanup, SkipOptional and HandleMessage all
        /// branch on this.
        /// </summary>
        int _primaryTarget = -1;

        public SelectActionTargetAndAdjacent(int playerIdx, CharacterId deckId, int cardId, TargetType targetType, int damage, bool ignoreFateCost, bool allowSkip = false)
        {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _cardId = cardId;
            _damage = damage;
            _targetType = targetType;
            _primaryTarget = -1;
            _ignoreFateCost = ignoreFateCost;
            _canSkipAdjacent = allowSkip;


            _card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
        }

        public override void Start()
        {

            this.RegisterHandlers();

            Table table = Table.Instance;
            table.TargetBoard.CanZoom = true;
            table.HandView.CanZoom = true;

            int min;
            int max;
            Session.Instance.GameState.ComputeActionCostRange(_card, out min, out max);
            table.TargetBoard.CanPick = true;
            // Enough fate means the lowest cost fits the fate on hand, unless ignoreFateCost is
            // set. No prompt is shown for the first pick; picking is simply enabled.
            _hasFate = _ignoreFateCost || (min <= Session.Instance.GameState.AvailableFate);

            table.HighlightActionModifiers(_card);

            // special case characters
            ActionCard card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            GameState state = Session.Instance.GameState;
            if (card.RequiresDiceRolls && 
                state.IsCharacterActive(CharacterId.MollyCarpenter) && 
                state.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
            {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }
        }

        private TargetValidity IsValidTarget(TargetState targetState)
        {
            TargetRow row;
            int column;
            Session.Instance.GameState.FindTargetCard(targetState.CardId, out row, out column);
            // Only cards in the primary's row and exactly one slot away pass. For example, a
            // primary in slot 2 allows slots 1 and 3, while the primary itself is at distance 0
            // and fails.
            if (row != _firstCardRow)
            {
                return TargetValidity.Invalid;
            }

            if (Math.Abs(column - _firstCardSlot) != 1)
            {
                return TargetValidity.Invalid; // only adjacent allowed
            }

            TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
            // Any accepts every type, and an exact match passes. CaseOrFoe also accepts Foe or
            // Case, and AdvantageOrObstacle also accepts Advantage or Obstacle. Everything else is
            // Invalid.
            if (_targetType != TargetType.Any && _targetType != targetCard.Type && 
               ! ((_targetType == TargetType.CaseOrFoe && (targetCard.Type == TargetType.Foe || targetCard.Type == TargetType.Case ))  || 
                  (_targetType == TargetType.AdvantageOrObstacle && (targetCard.Type == TargetType.Advantage || targetCard.Type == TargetType.Obstacle)))
               )
            {
                return TargetValidity.Invalid;
            }
            TargetValidity valid = TargetValidity.Invalid;
            // Foe and Case cards must be able to take this effect's damage on top of the damage
            // they already carry. Other types only need to be takeable by the deck's character.
            if (targetCard.Type == TargetType.Foe || targetCard.Type == TargetType.Case)
            {
                valid = Session.Instance.GameState.CanTargetBeDamagedByEffect(targetState, _deckId, targetState.Damage, _damage) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
            }
            else
            {
                valid = Session.Instance.GameState.CanTargetBeTakenBy(targetState, _deckId) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
            }
            return valid;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            // The target prompt can only have been opened after a primary pick, so it is ended
            // only then, along with the primary's highlight below.
            if (_primaryTarget != -1)
            {
                table.EndPromptForATarget();
            }
            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom = false;
            if (_primaryTarget != -1)
            {
                TargetRow row;
                int slot;
                table.TargetBoard.FindCardSlot(_primaryTarget, out row, out slot);
                table.ClearRelevantCardHighlight(row, slot);
            }
        }

        void OnMollyTalentRequest()
        {
			Session session = Session.Instance;
			if (session.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
			{
				Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
			}
			session.Bridge.BroadcastMessage(new MollyTalentRequested());
            End();
        }


        [HandlesMessage]
        public void HandleMessage(SelectTargetCard message)
        {
            Session session = Session.Instance;
            GameState state = session.GameState;
            Table table = Table.Instance;

            if (!_hasFate)
            {
                Table.Instance.WarnInsufficientFate();
                return;
            }

            TargetRow row;
            int slot;
            table.TargetBoard.FindCardSlot(message.CardId, out row, out slot);
            // Picking the primary again undoes it. The highlight is cleared, the prompt ended, the
            // hand card refocused and picking enabled again, so the next pick starts over as a
            // primary.
            if (_primaryTarget == message.CardId)
            {
                table.ClearRelevantCardHighlight(row, slot);
                _primaryTarget = -1;
                _firstCardSlot = 0;
                table.EndPromptForATarget();
                table.ReFocusHandCard(_deckId, _cardId, _ignoreFateCost);
                table.TargetBoard.CanPick = true;
                return;
            }

            if (_primaryTarget == -1)
            {
                TargetCard targetCard = StaticData.BookDecks[(int)state.BookId].Cards[message.CardId];
                // The action-type check applies only to the primary pick.
                if (!targetCard.ActionTypeMatches(_card))
                {
                    return;
                }

                _primaryTarget = message.CardId;
                _firstCardRow = row;
                _firstCardSlot = slot;

                // See if there is 1 or 2 adjacent targets available
                int count = 0;
                int onlyTarget = -1;
                // Checks slot - 1 and slot + 1, staying within 0 to MaxTargetSlots-1. onlyTarget
                // keeps the last valid neighbour found, which matters only when count ends at 1.
                if (slot > 0)
                {
                    TargetState rightState = state.GetTargetState(row, slot - 1);
                    if (rightState != null && !rightState.Inactive && IsValidTarget(rightState) != TargetValidity.Invalid)
                    {
                        ++count;
                        onlyTarget = rightState.CardId;
                    }
                }

                if (slot + 1 < GameState.MaxTargetSlots)
                {
                    TargetState leftState = state.GetTargetState(row, slot + 1);
                    if (leftState != null && !leftState.Inactive && IsValidTarget(leftState) != TargetValidity.Invalid)
                    {                    // can target againt the main card
                        ++count;
                        onlyTarget = leftState.CardId;
                    }
                }

                if (count == 0)
                {
                    // no possible adjacent
                    Finish(-1);
                }
                else if (count == 1 && !_canSkipAdjacent)
                {
                    Finish(onlyTarget);
                }
                else 
                {
                    string promptKey;
                    string promptString;
                    string prompt;
                    // Damage-dealing types get a prompt with the damage in {0}; for example, Foe
                    // uses "Play-Pick-Foe-For-Damage-Prompt". Other types use a prompt without a
                    // number.
                    if (_targetType == TargetType.Foe || _targetType == TargetType.Case || _targetType == TargetType.CaseOrFoe)
                    {
                        promptKey = "Play-Pick-" + _targetType + "-For-Damage-Prompt";
                        promptString = Core.LocalizationManager.GetString(StringDomain.UI, promptKey);
                        prompt = String.Format(promptString, _damage);
                   }
                    else   
                    {
                        promptKey = "Play-Pick-" + _targetType + "-Prompt";
                        prompt = Core.LocalizationManager.GetString(StringDomain.UI, promptKey);
                    }

                    // Allowing skips gives the optional-target close button; otherwise the
                    // mandatory-target kind is used.
                    table.PromptForATargetWithString(prompt, IsValidTarget,  _canSkipAdjacent ? Table.CloseButtonType.OptionalTarget : Table.CloseButtonType.MandatoryTarget);    
                    table.TargetBoard.CanZoom = true;
                    table.PromptForATarget(IsValidTarget);
                    // The primary stays highlighted while the second pick is awaited.
                    table.HighlightSpecificRelevantTarget(row, slot);
                }
            }
            else 
            {
                // Once a primary is set, any other card picked is taken as the adjacent target and
                // finishes the state.
                Finish(message.CardId);
            }
        }

        private void Finish(int secondaryTarget)
        {
            Session session = Session.Instance;
            GameState state = session.GameState;

            // Both ids are gathered so the MichaelCarpenter check can scan them, skipping -1 for a
            // missing second target.
            List<int> targets = new List<int>() { _primaryTarget, secondaryTarget } ;
            if (state.IsCharacterActive(CharacterId.MichaelCarpenter) && state.TalentForCharacterIsReady(CharacterId.MichaelCarpenter))
            {
                for (int i = 0; i < targets.Count; ++i)
                {
                    int target = targets[i];
                    if (target != -1 && PlayerActionHelper.IsTargetOutsideNormalActionRange(target, _deckId, _cardId))
                    {
						session.Bridge.BroadcastMessage(new MichaelTalentFired());
                        break;
                    }
                }
            }

			if (session.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
			{
				Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
			}


            if (secondaryTarget != -1) // -1 when there is no adjacent target or it was skipped
            {
                // Only the two-target form of the message carries the damage value.
                session.Bridge.BroadcastMessage(new PlayHandCardOnTargetAndAdjacent(_deckId, _cardId, _primaryTarget, secondaryTarget, _damage));
            }
            else
            {
                 session.Bridge.BroadcastMessage(new PlayHandCardOnTargetAndAdjacent(_deckId, _cardId, _primaryTarget));
            }
        }

        [HandlesMessage]
        public void HandleMessage(SkipOptional message)
        {
            // A skip before any primary is picked does nothing.
            if (_primaryTarget != -1)
            {
                Finish(-1);
            }
        }

        [HandlesMessage]
        
        public void HandleMessage(CancelHandCard message)
        {
			// A locked action card cannot be cancelled, so the state stays active.
			if (Session.Instance.GameState.ActionCardLocked)
			{
				return;
			}
			Session session = Session.Instance;
			if (session.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
			{
				Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
			}
	   
            // Unfocus the hand card first, then return the same player to action selection.
            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
            End();
        }

     
    }
}
