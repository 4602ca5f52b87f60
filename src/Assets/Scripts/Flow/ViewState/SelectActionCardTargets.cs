/*
 * Runs the view step where the player picks several targets of one type for a damaging action
 * card, bounded by a minimum and a maximum count. Start computes the valid targets once and shows
 * a prompt whose text says Foe for Foe targets and Case for any other type. Each SelectTargetCard
 * adds or removes a pick, then the valid and picked cards are highlighted again. The selection
 * ends once the maximum is reached or every valid target is picked, and Finish broadcasts
 * PlayHandCard with the ids. CancelHandCard goes back to action selection unless the card is
 * locked.
 */
using System;
using System.Collections.Generic;


using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class SelectActionCardTargets : ViewStateNode
    {
        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly TargetType _targetType;
        private readonly int _damageAmount;
        private readonly int _cardId;
        private readonly int _minTargets;
        private readonly int _maxTargets;
        private readonly bool _ignoreFate;

        /// <summary>
        /// Ids of the valid targets, filled once in Start. Its count caps how many picks can finish
        /// the selection.
        /// </summary>
        private List<int> _validTargets;
        private List<int> _selectedTargets;
        private ActionCard _card;
        private bool _hasFate;

        public SelectActionCardTargets(
            int playerIdx,
            CharacterId deckId,
            int cardId, 
            TargetType targetType, 
            int damage,
            int minTargets,
            int maxTargets,
            bool ignoreFate = false)
        {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _targetType = targetType;
            _damageAmount = damage;
            _cardId = cardId;
            _minTargets = minTargets;
            _maxTargets = maxTargets;
            _ignoreFate = ignoreFate;

            // The capacities only size the lists up front; they do not limit how many ids can be
            // added.
            _selectedTargets = new List<int>(maxTargets);
            _validTargets = new List<int>(12);
        }

        public override void Start()
        {
            this.RegisterHandlers();

            ComputeValidTargets();
            Table table = Table.Instance;

            String prompt;
            // With more than one allowed target, the multiple-pick text takes the maximum as {0}
            // and the damage as {1}; for example, max 3 and damage 2. A single target uses only
            // the damage, as {0}.
            if (_maxTargets > 1)
            {
                String promptKey = "Play-Pick-Multiple-" + ((_targetType == TargetType.Foe)?"Foe":"Case") + "-For-Damage-Prompt";
                String promptString = Core.LocalizationManager.GetString(StringDomain.UI, promptKey);
                prompt = String.Format(promptString, _maxTargets, _damageAmount);
            }
            else
            {
                String promptKey = "Play-Pick-" + ((_targetType == TargetType.Foe) ? "Foe" : "Case") + "-For-Damage-Prompt";
                String promptString = Core.LocalizationManager.GetString(StringDomain.UI, promptKey);
                prompt = String.Format(promptString, _damageAmount);
            }
            // A minimum of zero shows no close button. Any higher minimum uses the
            // mandatory-target kind.
            table.PromptForATargetWithString(prompt,IsValidTarget, _minTargets == 0 ? Table.CloseButtonType.None : Table.CloseButtonType.MandatoryTarget);

            _card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            int min;
            int max;
            Session.Instance.GameState.ComputeActionCostRange(_card, out min, out max);
            table.TargetBoard.CanPick = true;
            // Enough fate means the lowest cost fits the fate on hand, unless ignoreFate skips the
            // check. Picks are still enabled either way, so a pick can raise the warning.
            _hasFate = _ignoreFate || (min <= Session.Instance.GameState.AvailableFate);
            table.TargetBoard.CanZoom = true;
            table.HighlightActionModifiers(_card);

            // special case characters
            GameState state = Session.Instance.GameState;
            if (_card.RequiresDiceRolls &&
                state.IsCharacterActive(CharacterId.MollyCarpenter) &&
                state.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady)
            {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        void ComputeValidTargets()
        {
            GameState state = Session.Instance.GameState;

            // The upper row is scanned before the lower row, so the ids are listed upper first.
            // With both rows full, the list can reach twice MaxTargetSlots.
            _validTargets.Clear();
            // each column is a max of 2 cards
            for (int i = 0; i < GameState.MaxTargetSlots; ++i)
            {
                TargetState target = state.GetTargetState(TargetRow.Upper, i);
                if (IsValidTarget(target) != TargetValidity.Invalid)
                {
                    _validTargets.Add(target.CardId);
                }
            }
            for (int i = 0; i < GameState.MaxTargetSlots; ++i)
            {
                TargetState target = state.GetTargetState(TargetRow.Lower, i);
                if (IsValidTarget(target) != TargetValidity.Invalid)
                {
                    _validTargets.Add(target.CardId);
                }
            }
        }

        private TargetValidity IsValidTarget(TargetState targetState)
        {
            // Empty slots arrive here as null from ComputeValidTargets and are rejected before any
            // lookup.
            if (targetState == null || targetState.Inactive)
            {
                return TargetValidity.Invalid;
            }

            TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];
            if (targetCard.Type != _targetType)
            {
                return TargetValidity.Invalid;
            }
            ActionCard card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            // Validity depends on the active character, this card and the target's current damage.
            // The result is either Guaranteed or Invalid, never partial.
            return Session.Instance.GameState.CanTargetBeActedOnBy(targetState, Session.Instance.GameState.ActiveCharacterId, card, targetState.Damage) ? 
                TargetValidity.Guaranteed : TargetValidity.Invalid;
        }

        /// <summary>
        /// Highlights every picked card by its board slot. It is called after each call to
        /// HighlightValidTargets in HandleMessage.
        /// </summary>
        void HighlightSelectedCards()
        {
            Table table = Table.Instance;
            for (int i = 0; i < _selectedTargets.Count; ++i)
            {
                int cardId = _selectedTargets[i];
                TargetRow row;
                int slot;
                table.TargetBoard.FindCardSlot(cardId, out row, out slot);
                table.HighlightSpecificRelevantTarget(row, slot);
            }
        }

        void OnMollyTalentRequest()
        {
            // Disables the MollyCarpenter talent button, asks for the talent and ends this state
            // without playing the card.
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
            Table table = Table.Instance;
            GameState state = session.GameState;

            // Picks are refused with a warning when fate is too low.
            if (!_hasFate)
            {
                table.WarnInsufficientFate();
                return;
            }

            TargetCard targetCard = StaticData.BookDecks[(int)state.BookId].Cards[message.CardId];
            if (!targetCard.ActionTypeMatches(_card))
            {
                return;
            }
            TargetRow row;
            int slot;
            table.TargetBoard.FindCardSlot(message.CardId, out row, out slot);


			// Un-picking drops the id and redraws the highlights. It never finishes the selection,
			// even when fewer than the minimum remain.
			if (_selectedTargets.Contains(message.CardId))
			{
                // User is un-picking
                _selectedTargets.Remove(message.CardId);
                table.ClearRelevantCardHighlight(row, slot);
                table.HighlightValidTargets(IsValidTarget, false);
                HighlightSelectedCards();
				return;
			}
            else
            {
                _selectedTargets.Add(message.CardId);
            }

            // are we done yet?
            if (_selectedTargets.Count >= _maxTargets || _selectedTargets.Count >= _validTargets.Count)
            {
                Finish();
                return;
            }
            table.HighlightValidTargets(IsValidTarget, false);
            HighlightSelectedCards();

        }

        private void Finish()
        {
            Session session = Session.Instance;
            GameState state = session.GameState;

            // With MichaelCarpenter active and its talent ready, one MichaelTalentFired goes out
            // if any pick lies outside the card's normal range. The break stops after the first
            // such pick.
            if (state.IsCharacterActive(CharacterId.MichaelCarpenter) && state.TalentForCharacterIsReady(CharacterId.MichaelCarpenter))
            {
                for (int i = 0; i < _selectedTargets.Count; ++i)
                {
                    int target = _selectedTargets[i];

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

            // The full pick list goes out, with ids in the order they were picked.
            session.Bridge.BroadcastMessage(new PlayHandCard(_deckId, _cardId, _selectedTargets));
        }

        [HandlesMessage]
        public void HandleMessage(CancelHandCard message)
        {
            // A locked action card cannot be cancelled, so the state stays active.
            if (Session.Instance.GameState.ActionCardLocked)
            {
                return;
            }

            if (Session.Instance.GameState.IsCharacterActive(CharacterId.MollyCarpenter))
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
