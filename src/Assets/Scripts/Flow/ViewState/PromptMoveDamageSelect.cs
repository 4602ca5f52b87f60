/*
 * Runs a two-stage board pick that sends a MoveDamagePlayed naming a source card and a destination
 * card. The first pick must be a card of the source type that can be healed by its current damage.
 * The second must be a card of the destination type that can take _toDamage more from the
 * character. With the highest flags set, each pick must also carry at least as much damage as any
 * board card of its type. The _firstTargetCard field sets the stage for both IsValidTarget and the
 * select handler: -1 means no source is chosen yet.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using System;

namespace MIMELIO.Flow.ViewState
{
    public class PromptMoveDamageSelect : ViewStateNode
    {
        /// <summary>
        /// Card id of the chosen source, or -1 while the first pick is open. This sentinel switches
        /// IsValidTarget and the select handler between the source and destination stages.
        /// </summary>
        private int _firstTargetCard = -1;
        /// <summary>
        /// Slot of the source within _row, or -1 when no source is chosen.
        /// </summary>
        private int _firstTargetSlot = -1;
        private readonly CharacterId _characterId;
        private readonly TargetType _fromType;
        private readonly int _fromDamage;
        private readonly TargetType _toType;
        private readonly int _toDamage;
        /// <summary>
        /// When true, the source must hold damage at least equal to the highest damage on any board
        /// card of _fromType (see CheckIsHighest).
        /// </summary>
        private readonly bool _sourceHighest;
        /// <summary>
        /// When true, the destination must hold damage at least equal to the highest damage on any
        /// board card of _toType.
        /// </summary>
        private readonly bool _targetHighest;
        /// <summary>
        /// Row of the first pick, filled by FindCardSlot. The second pick's slot is looked up in
        /// this same row.
        /// </summary>
        private TargetRow _row;
        /// <summary>
        /// View of the source card, kept so it can be unselected when the pick completes, is undone
        /// or is skipped.
        /// </summary>
        private TargetCardView _firstCardView;

        public PromptMoveDamageSelect(CharacterId characterId, TargetType fromType, int fromDamage, TargetType toType, int toDamage,
                                           bool sourceHighest, bool targetHighest)
        {
            _characterId = characterId;
            _fromType = fromType;
            _fromDamage = fromDamage;
            _toType = toType;
            _toDamage = toDamage;
            _sourceHighest = sourceHighest;
            _targetHighest = targetHighest;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            SetupInitialPick();
        }

        /// <summary>
        /// Closes the target prompt and turns off picking and zoom when the node ends.
        /// </summary>
        protected override void Cleanup()
        {
            Table table = Table.Instance;

            table.EndPromptForATarget();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        private void SetupInitialPick()
        {
            Table table = Table.Instance;

            // Foe selects the Foe text; every other source type falls to the Case text.
            string key = "Play-Pick-" + (_fromType == TargetType.Foe ? "Foe" : "Case") + "-For-Damage-Prompt";
            string targetPrompt = LocalizationManager.GetString(StringDomain.UI, key);

            // The amount is negated for display, so a _fromDamage of 2 is formatted as -2. This
            // stage offers the SkipOptional close button, which matches the SkipOptional handler
            // below.
            table.PromptForATargetWithString(string.Format(targetPrompt, -_fromDamage), IsValidTarget, Table.CloseButtonType.SkipOptional);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        /// <summary>
        /// Used when the highest rule is off. A source only needs to be healable by its full
        /// current damage. A destination only needs to accept _toDamage on top of its current
        /// damage from _characterId.
        /// </summary>
        private bool CheckAny(TargetState targetState, bool isSource)
        {
            GameState gameState = Session.Instance.GameState;

            if (isSource)
            {
                return gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
            }

            return gameState.CanTargetBeDamagedByEffect(targetState, _characterId, targetState.Damage, _toDamage);
        }

        /// <summary>
        /// Applies the same heal or damage check as CheckAny, then scans every slot of both rows
        /// for cards of the checked type and keeps their largest damage. The candidate passes only
        /// if its damage is at least that maximum, so ties pass: two Foe cards at 3 damage are both
        /// valid. The maximum starts at 0, so a scan that finds no matching card never rejects.
        /// </summary>
        private bool CheckIsHighest(TargetState targetState, bool isSource)
        {
            GameState gameState = Session.Instance.GameState;
            int highestDamage = 0;
            bool priorConditionsMet = false;
            // The source stage compares against _fromType cards; the destination stage compares
            // against _toType cards.
            TargetType checkType = isSource ? _fromType : _toType;
    
            if (isSource)
            {
                priorConditionsMet = gameState.CanTargetBeHealedByEffect(targetState, targetState.Damage);
            }
            else
            {
                priorConditionsMet = gameState.CanTargetBeDamagedByEffect(targetState, _characterId, targetState.Damage, _toDamage);
            }
    
            // The board scan is skipped when the heal or damage check has already failed.
            if (priorConditionsMet)
            {
                for (int i=0; i < GameState.MaxTargetSlots; i++)
                {
                    TargetState current = gameState.GetTargetState(TargetRow.Upper, i);
    
                    // Empty slots come back as null and are passed over.
                    if (current != null)
                    {    
                        TargetCard card = gameState.BookDeck.Cards[current.CardId];
    
                        if (card.Type == checkType)
                        {
                            highestDamage = Math.Max(highestDamage, current.Damage);
                        }
                    }
    
                    current = gameState.GetTargetState(TargetRow.Lower, i);
    
                    if (current != null)
                    {   
                        TargetCard card = gameState.BookDeck.Cards[current.CardId];
    
                        if (card.Type == checkType)
                        {
                            highestDamage = Math.Max(highestDamage, current.Damage);
                        }
                    }
                }
    
                // The candidate sits on the board itself, so its own damage is part of the maximum
                // it is compared against.
                priorConditionsMet = targetState.Damage >= highestDamage;
            }
    
            return priorConditionsMet;
        }

        /// <summary>
        /// Validity callback handed to the table prompt. A null state is always invalid. While no
        /// source is chosen, only _fromType cards are tested against the source rules. After that,
        /// only _toType cards are tested against the destination rules. The result is either
        /// Guaranteed or Invalid.
        /// </summary>
        private TargetValidity IsValidTarget(TargetState targetState)
        {
            if (targetState == null)
            {
                return TargetValidity.Invalid;
            }

            GameState gameState = Session.Instance.GameState;
            TargetValidity priorCheck = TargetValidity.Invalid;
            TargetCard card = gameState.BookDeck.Cards[targetState.CardId];

            if (_firstTargetCard == -1)
            {
                if (card.Type != _fromType)
                {
                    return TargetValidity.Invalid;
                }

                if (_sourceHighest)
                {
                    priorCheck = CheckIsHighest(targetState, true) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
                }
                else
                {
                    priorCheck = CheckAny(targetState, true) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
                }
            }
            else
            {
                if (card.Type != _toType)
                {
                    return TargetValidity.Invalid;
                }

                if (_targetHighest)
                {
                    priorCheck = CheckIsHighest(targetState, false) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
                }
                else
                {
                    priorCheck = CheckAny(targetState, false) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
                }
            }

            return priorCheck;
        }

        /// <summary>
        /// First pick: records the source card, its row, slot and view. It then switches the prompt
        /// to the destination text, formatted with _toDamage and the source card's localized title,
        /// and highlights the source. This stage offers no close button.
        /// </summary>
        public void HandleMessage(SelectTargetCard message)
        {
            if (_firstTargetCard == -1)
            {
                Table table = Table.Instance;
                TargetBoard targetBoard = table.TargetBoard;

                _firstTargetCard = message.CardId;
                targetBoard.FindCardSlot(_firstTargetCard, out _row, out _firstTargetSlot);
                _firstCardView = targetBoard.GetCardView(_row, _firstTargetSlot);

                GameState gameState = Session.Instance.GameState;
                string key = "Play-Pick-" + (_toType == TargetType.Foe ? "Foe" : "Case") + "-For-Move-Damage-Prompt";
                string targetPrompt = LocalizationManager.GetString(StringDomain.UI, key);
                string cardName = LocalizationManager.GetString(StringDomain.BookDeck, gameState.BookDeck.StringKey + "-Card-" + _firstTargetCard + "-Title");

                table.PromptForATargetWithString(string.Format(targetPrompt, _toDamage, cardName), IsValidTarget, Table.CloseButtonType.None);
                table.HighlightSpecificRelevantTarget(_row, _firstTargetSlot);
                
            }
            else if (message.CardId != _firstTargetCard)
            {
                // A different card was picked as destination. The source view is unselected and
                // both card ids are broadcast; this handler does not call End.
                Table table = Table.Instance;
                TargetBoard targetBoard = table.TargetBoard;
                int secondSlot = -1;
   
                targetBoard.FindCardSlot(message.CardId, _row, out secondSlot);
                _firstCardView.UnSelect();

                Session.Instance.Bridge.BroadcastMessage(new MoveDamagePlayed(_characterId, _firstTargetCard, message.CardId));
            }
            else
            {
                // Picking the source card again undoes the first pick. The state is reset, the
                // view is unfocused and unselected, and the first-stage prompt is shown again.
                _firstTargetCard = -1;
                _firstTargetSlot = -1;
                Table.Instance.FocusLayer.UnfocusElement(_firstCardView);
                _firstCardView.UnSelect();
                _firstCardView = null;

                SetupInitialPick();
            }
        }

        /// <summary>
        /// Clears the source choice and its view selection, then closes the target prompt without
        /// opening a new one.
        /// </summary>
        public void HandleMessage(CancelTargetCard message)
        {
            _firstTargetCard = -1;
            _firstCardView.UnSelect();
            _firstCardView = null;
            Table.Instance.EndPromptForATarget();
        }

        /// <summary>
        /// Unselects any chosen source and broadcasts a MoveDamagePlayed that carries only the
        /// character and no card ids.
        /// </summary>
        public void HandleMessage(SkipOptional message)
        {
            if (_firstCardView != null)
            {
                _firstCardView.UnSelect();
            }

            Session.Instance.Bridge.BroadcastMessage(new MoveDamagePlayed(_characterId));
        }

        /// <summary>
        /// Drops the source choice and reopens the first-stage prompt. Unlike the re-pick path, it
        /// does not unselect or unfocus the source view.
        /// </summary>
        public void HandleMessage(CancelBack message)
        {
            _firstCardView = null;
            _firstTargetSlot = -1;
            _firstTargetCard = -1;
            SetupInitialPick();
        }
    }
}
