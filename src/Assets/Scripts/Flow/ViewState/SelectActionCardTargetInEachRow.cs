/*
 * Runs the view step where the player picks targets for an action card, at most one from each row
 * of the target board. The constructor looks up the card and turns its action type into the only
 * kind of target it accepts. Start allows picking in every case, but it shows the prompt only when
 * there is enough fate. Each SelectTargetCard message adds or removes a pick. After the first pick
 * the other row is scanned, and the card is played at once if that row has nothing left to hit.
 * Finish broadcasts PlayHandCard with the picked ids, while CancelHandCard queues the states that
 * lead back to action selection.
 */
using System;
using System.Collections.Generic;

using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class SelectActionCardTargetInEachRow : ViewStateNode
    {
        private readonly int _playerIdx;
        private readonly CharacterId _deckId;
        private readonly int _cardId;
        private readonly int _damage;
        private readonly bool _ignoreFate;
        private readonly ActionCard _card;
        private readonly TargetType _targetType;
        private bool _hasFate; // whether action has sufficient fate

        /// <summary>
        /// Card ids in the order they were picked. Index 0 is the first pick, and IsValidTarget
        /// compares its row with the row of any later candidate.
        /// </summary>
        private List<int> _selectedTargets = new List<int>(2);

        public SelectActionCardTargetInEachRow(
            int playerIdx, CharacterId deckId, int cardId, int damage, bool ignoreFate = false)
        {
            _playerIdx = playerIdx;
            _deckId = deckId;
            _cardId = cardId;
            _damage = damage;
            _ignoreFate = ignoreFate;

            _card = StaticData.CharacterDecks[(int)_deckId].Cards[_cardId];
            // Turns the action type into the one target type the card may pick. For example,
            // Investigate accepts only Case cards, and any action type not listed accepts Any.
            switch (_card.Type)
            {
                case ActionType.Attack:
                    _targetType = TargetType.Foe;
                    break;
                case ActionType.Investigate:
                    _targetType = TargetType.Case;
                    break;
                case ActionType.Overcome:
                    _targetType = TargetType.Obstacle;
                    break;
                case ActionType.TakeAdvantage:
                    _targetType = TargetType.Advantage;
                    break;
                default:
                    _targetType = TargetType.Any;
                    break;
            }
        }

        public override void Start()
        {
            this.RegisterHandlers();

            Table table = Table.Instance;
            table.TargetBoard.CanZoom = true;
            table.HandView.CanZoom = true;

            int min, max;
            // Only the lowest possible cost matters. For example, min 2 with 3 fate available
            // passes, and min 2 with 1 available fails. ignoreFate skips the comparison entirely.
            Session.Instance.GameState.ComputeActionCostRange(_card, out min, out max);
            _hasFate = _ignoreFate || (min <= Session.Instance.GameState.AvailableFate);

            table.HighlightActionModifiers(_card);

            // Without enough fate no prompt is shown. Picking is still enabled below, so a pick
            // reaches HandleMessage and triggers the insufficient-fate warning.
            if (_hasFate)
            {
                // The key includes the target type name. Foe gives
                // "Play-Pick-Foe-From-Each-Row-For-Damage-Prompt", and the damage fills
                // placeholder {0}.
                string promptKey = "Play-Pick-" + _targetType + "-From-Each-Row-For-Damage-Prompt";
                string promptString = string.Format(Core.LocalizationManager.GetString(StringDomain.UI,  promptKey), _damage);
                table.PromptForATargetWithString(promptString, IsValidTarget,Table.CloseButtonType.None);
                table.TargetBoard.CanZoom = true;
            }
            table.TargetBoard.CanPick = true;

            // special case characters
            GameState state = Session.Instance.GameState;
            // The MollyCarpenter talent button appears only for cards that roll dice while that
            // character is active with its talent ready. Pressing it ends this state through
            // OnMollyTalentRequest.
            if (_card.RequiresDiceRolls &&
                state.IsCharacterActive(CharacterId.MollyCarpenter) &&
                state.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady) {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }
        }

        private TargetValidity IsValidTarget(TargetState targetState)
        {
            TargetRow row;
            int column;
            Session.Instance.GameState.FindTargetCard(targetState.CardId, out row, out column);
            TargetCard targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];

            // The type is checked first, so a card of the wrong type is never offered, whatever
            // row it sits in.
            if (_targetType != TargetType.Any && _targetType != targetCard.Type)
            {
                return TargetValidity.Invalid;
            }

            // With no pick yet, either row is open and the card's own rules decide.
            if (_selectedTargets.Count == 0)
            {
                return RuleCalculator.CheckValidTarget(_deckId, _cardId, row, column);
            }
            else
            {
                // already did first row
                TargetRow otherRow;
                int otherColumn;
                Session.Instance.GameState.FindTargetCard(_selectedTargets[0], out otherRow, out otherColumn);
                // After one pick, only cards in the other row can qualify. Cards in the same row,
                // including the first pick itself, fall through to Invalid.
                if (row != otherRow)
                {
                    return RuleCalculator.CheckValidTarget(_deckId, _cardId, row, column);
                }
            }
            return TargetValidity.Invalid;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();
            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom = false;


            // Only the first pick is given a highlight in HandleMessage, so only that one needs
            // clearing.
            if (_selectedTargets.Count > 0)
            {
                TargetRow row;
                int slot;
                table.TargetBoard.FindCardSlot(_selectedTargets[0], out row, out slot);
                table.ClearRelevantCardHighlight(row, slot);
            }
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
            Table table = Table.Instance;

            // Every pick is refused with a warning when Start found the fate too low.
            if (!_hasFate)
            {
                Table.Instance.WarnInsufficientFate();
                return;
            }

            TargetCard targetCard = StaticData.BookDecks[(int)state.BookId].Cards[message.CardId];
            // Cards that do not match the action type are ignored without any feedback.
            if (!targetCard.ActionTypeMatches(_card))
            {
                return;
            }

            TargetRow row;
            int slot;
            table.TargetBoard.FindCardSlot(message.CardId, out row, out slot);

            // Picking a chosen card again drops it and re-prompts. Once the list is empty,
            // IsValidTarget goes back to accepting either row.
            if (_selectedTargets.Contains(message.CardId))
            {
                // User is un-picking
                table.ClearRelevantCardHighlight(row, slot);
                _selectedTargets.Remove(message.CardId);
                table.PromptForATarget(IsValidTarget);
                return;
            }
            else
            {
                _selectedTargets.Add(message.CardId);
            }


            // After the first pick, count the active, valid cards in the opposite row. For
            // example, a first pick in Upper scans Lower slots 0 to MaxTargetSlots-1. A count of
            // zero plays the card on the single target straight away.
            if (_selectedTargets.Count == 1)
            {
                int count = 0;
                TargetRow otherRow = row == TargetRow.Upper ? TargetRow.Lower : TargetRow.Upper;
                for (int i = 0; i < GameState.MaxTargetSlots; ++i)
                {
                    TargetState otherTarget = state.GetTargetState(otherRow, i);
                    if (otherTarget != null && !otherTarget.Inactive)
                    {
                        TargetValidity validity = IsValidTarget(otherTarget);
                        if (validity != TargetValidity.Invalid)
                        {
                            ++count;
                        }
                    }
                }
                if (count == 0)
                {
                    // no more valid targets
                    Finish();
                }
                else
                {
                    table.PromptForATarget(IsValidTarget);
                    table.HighlightSpecificRelevantTarget(row, slot);
                }
            }
            else
            {
                // A second pick completes the selection, so this state never sends more than two
                // targets.
                Finish();
            }
        }

        private void Finish()
        {
            Session session = Session.Instance;
            GameState state = session.GameState;

            // When MichaelCarpenter is active with its talent ready, MichaelTalentFired is
            // broadcast if any picked target lies outside the card's normal range. The break keeps
            // it to one message even when both targets qualify. It is sent before PlayHandCard.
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

            if (state.IsCharacterActive(CharacterId.MollyCarpenter))
            {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }

            // The whole pick list goes out, holding one or two ids.
            session.Bridge.BroadcastMessage(new PlayHandCard(_deckId, _cardId, _selectedTargets));
        }

        [HandlesMessage]
        public void HandleMessage(CancelHandCard message)
        {
            GameState state = Session.Instance.GameState;

            // A locked action card cannot be cancelled, so the message is ignored and the state
            // stays active.
            if (Session.Instance.GameState.ActionCardLocked)
            {
                return;
            }

            if (state.IsCharacterActive(CharacterId.MollyCarpenter))
            {
                Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            }
            // Queued in order: first the hand card is unfocused, then action selection resumes for
            // the same player.
            ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
            ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
            End();
        }
        
    }    
}
