/*
 * Runs the view step for an action card that must target the nearest or farthest eligible card by
 * column, as chosen by the shortest flag. FindTargets walks the columns from one end and stops at
 * the first column that holds an active card of the wanted type in either row. It keeps those
 * cards only if the character can take them. IsValidTarget marks just those cards as Guaranteed,
 * so at most one card per row is offered. A single accepted pick broadcasts PlayHandCard, and
 * CancelHandCard returns to action selection.
 */
using System;


using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class SelectActionCardTargetShortestOrLongestRange : ViewStateNode
    {
        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly int _cardId;
        private readonly bool _shortest;
        private readonly bool _ignoreFate;
        private ActionCard _card;
        private bool _hasFate;

        public SelectActionCardTargetShortestOrLongestRange(int playerIdx, CharacterId deckId, int cardId, bool shortest, bool ignoreFate = false)
        {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _cardId = cardId;
            _shortest = shortest;
            _ignoreFate = ignoreFate;
        }

        public override void Start()
        {
            this.RegisterHandlers();

            Table table = Table.Instance;
            
            table.TargetBoard.CanZoom = true;
            table.HandView.CanZoom = true;


            GameState state = Session.Instance.GameState;
            // _card is set here, not in the constructor, so the message handlers depend on Start
            // having run.
            _card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];

            // The prompt is shown even when fate is too low; that check happens only when a pick
            // arrives.
            table.PromptForATarget(IsValidTarget);

            int minFate;
            int maxFate;
            Session.Instance.GameState.ComputeActionCostRange(_card, out minFate, out maxFate);
            table.TargetBoard.CanPick = true;
            // Enough fate means the lowest cost fits the fate on hand. For example, min 1 with 0
            // available refuses every pick. ignoreFate bypasses this.
            _hasFate = _ignoreFate || (minFate <= Session.Instance.GameState.AvailableFate);


            table.HighlightActionModifiers(_card);
            // special case characters
            if (_card.RequiresDiceRolls &&
                state.IsCharacterActive(CharacterId.MollyCarpenter) &&
                state.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
            {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }

        }

        public TargetValidity IsValidTarget(TargetState targetState)
        {
            TargetValidity valid = TargetValidity.Invalid;

            TargetState upperTargetState;
            TargetState lowerTargetState;
            // The search looks for Obstacle cards in the direction set by _shortest. A card is
            // valid only if it is exactly the upper or lower result of that search.
            if (FindTargets(TargetType.Obstacle, _shortest, _deckId, out upperTargetState, out lowerTargetState))
            {
                if (upperTargetState != null && upperTargetState == targetState)
                {
                    valid = TargetValidity.Guaranteed;
                }
                if (lowerTargetState != null && lowerTargetState == targetState)
                {
                    valid = TargetValidity.Guaranteed;
                }
            }
            return valid;
        }

        /// <summary>
        /// Returns whether any card in the first matching column can be taken by the character.
        /// Each out value holds a takeable card or null. Forward scans from column 0 upward;
        /// otherwise the scan runs from column 5 down to 0.
        /// </summary>
        static public bool FindTargets(TargetType targetType, 
            bool forward, 
            CharacterId characterId, 
            out TargetState upperTargetState, 
            out TargetState lowerTargetState)
        {
            upperTargetState = null;
            lowerTargetState = null;

            bool found = false;
            bool valid = false;
            if (forward)
            {
                // The iterator calls FindColumnTargets before advancing, so the loop stops right
                // after the first column with a match. For example, a match at column 2 leaves
                // found true, and the out values keep that column's cards.
                for (int column = 0; column < GameState.MaxTargetSlots && !found; found = FindColumnTargets(column, targetType, characterId, out upperTargetState, out lowerTargetState), ++column)
                {
                    // empty
                }
            }
            else
            {
                for (int column = 5; column >= 0 && !found; found = FindColumnTargets(column, targetType, characterId, out upperTargetState, out lowerTargetState), --column)
                {
                    // empty
                }
            }

            // valid is true if either row's card is takeable. For example, a takeable upper card
            // with an untakeable lower one returns true, with lowerTargetState cleared to null.
            if (found)
            {
                if (upperTargetState != null)
                {
                    valid = Session.Instance.GameState.CanTargetBeTakenBy(upperTargetState, characterId);
                    if (!valid)
                    {
                        upperTargetState = null;
                    }
                }
                if (lowerTargetState != null)
                {
                    bool lowerValid = Session.Instance.GameState.CanTargetBeTakenBy(lowerTargetState, characterId);
                    valid |= lowerValid;
                    if (!lowerValid)
                    {
                        lowerTargetState = null;
                    }
                }
            }
            return valid;
        }

        static private bool FindColumnTargets(int column, TargetType targetType, CharacterId characterId, out TargetState upperTargetState, out TargetState lowerTargetState)
        {
            GameState state = Session.Instance.GameState;

            // Both rows of one column are checked separately, so a single column can yield two
            // cards.
            TargetState upperMaybe = state.GetTargetState(TargetRow.Upper, column);
            TargetState lowerMaybe = state.GetTargetState(TargetRow.Lower, column);
            upperTargetState = null;
            lowerTargetState = null;
            bool found = false;
            if (IsRightType(upperMaybe, targetType))
            {
                upperTargetState = upperMaybe;
                found = true;
            }
            if (IsRightType(lowerMaybe, targetType))
            {
                lowerTargetState = lowerMaybe;
                found = true;
            }
            return found;
        }

        static private bool IsRightType(TargetState targetState, TargetType targetType)
        {
            // Empty slots and inactive cards never count as the right type.
            return targetState != null && !targetState.Inactive && Session.Instance.GameState.BookDeck.Cards[targetState.CardId].Type == targetType;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();

            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom = false;
        }


        void OnMollyTalentRequest()
        {
            Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            Session.Instance.Bridge.BroadcastMessage(new MollyTalentRequested());
            End();
        }

        [HandlesMessage]
        public void HandleMessage(SelectTargetCard message)
        {
            Session session = Session.Instance;
            GameState state = session.GameState;

            // Picks are refused with a warning when fate is too low.
            if (!_hasFate)
            {
                Table.Instance.WarnInsufficientFate();
                return;
            }
            TargetCard targetCard = StaticData.BookDecks[(int)state.BookId].Cards[message.CardId];
            if (!targetCard.ActionTypeMatches(_card))
            {
                return;
            }

            // MichaelTalentFired goes out before PlayHandCard, and only when the picked card lies
            // outside the card's normal range while that talent is ready.
            if (state.IsCharacterActive(CharacterId.MichaelCarpenter) && state.TalentForCharacterIsReady(CharacterId.MichaelCarpenter) &&
                PlayerActionHelper.IsTargetOutsideNormalActionRange(message.CardId, _deckId, _cardId))
            {
                session.Bridge.BroadcastMessage(new MichaelTalentFired());
            }
            if (state.IsCharacterActive(CharacterId.MollyCarpenter))
            {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }

            // One accepted pick completes this state, and the card is sent with that single id.
            session.Bridge.BroadcastMessage(new PlayHandCard(_deckId, _cardId, message.CardId));
        }

        [HandlesMessage]
        public void HandleMessage(CancelHandCard message)
        {
            GameState state = Session.Instance.GameState;

            // A locked action card cannot be cancelled, so the state stays active.
            if (state.ActionCardLocked)
            {
                return;
            }

            if (state.IsCharacterActive(CharacterId.MollyCarpenter))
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
