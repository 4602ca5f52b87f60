/*
 * Applies a player's hand, stunt, pass and discard actions to the game state held by
 * Session.Instance. Each change is made on GameState first, and the matching animation is then
 * queued on ViewSequencer, with the follow-up game steps staged or queued on PlaySequencer. The
 * "locked action card" fields on GameState are the main shared state. LockActionCard and
 * LockDiscardCard set the card id, its dice rolls and their sums. ModifyActionRoll,
 * DiscardForFate, TargetsNoLongerReachable, IsTargetOutsideNormalActionRange and the draw helpers
 * read those fields later, so a card has to be locked before those calls act on it.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using PlayState = MIMELIO.Flow.PlayState;
using ViewState = MIMELIO.Flow.ViewState;
using UnityEngine;

namespace MIMELIO.Gameplay
{
    public static class PlayerActionHelper
    {
        /// <summary>
        /// Unpacks the network message and forwards its deck id, card id and IgnoreFate flag to the
        /// overload below.
        /// </summary>
        public static CardRollOutcome LockActionCard(LockHandCard message)
        {
            return LockActionCard(message.DeckId, message.CardId, message.IgnoreFate);
        }

        /// <summary>
        /// Locks a hand card as the pending action and works out its result. It rolls the dice set
        /// by the card's DiceRollType, lets GameState adjust the roll, and works out the fate cost
        /// with its modifiers. It returns FateDebt if that cost exceeds AvailableFate, NoTargets if
        /// RuleCalculator finds no valid target, and Good otherwise. The roll lists and sums it
        /// leaves on GameState are the values that ModifyActionRoll and the range check use later.
        /// </summary>
        public static CardRollOutcome LockActionCard(CharacterId deckId, int cardId, bool ignoreFate)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            // Locking a different card while one is already locked is only logged. Execution
            // carries on, and the new card overwrites the locked fields.
            if (gameState.ActionCardLocked)
            {
                if (deckId != gameState.LockedActionCardDeckId || cardId != gameState.LockedActionCardId)
                {
                    Debug.LogFormat(
                        "Action card {0} {1} already locked when playing {2} {3}",
                        gameState.LockedActionCardDeckId,
                        gameState.LockedActionCardId,
                        deckId,
                        cardId);
                }
            }

            // The card's static definition is looked up by deck index and card index. Both ids
            // must be in range for StaticData.CharacterDecks.
            var actionCard = StaticData.CharacterDecks[(int)deckId].Cards[cardId];
            gameState.LockedActionCardDeckId = deckId;
            gameState.LockedActionCardId = cardId;

            // The fate roll list and sum are reset on every lock, even when the card rolls another
            // kind of die. This keeps a fate roll from an earlier card out of this card's cost.
            GameLog.Instance.LogAtteptToPlayCard(gameState.ActiveCharacterId, deckId, cardId);

            // Calculate fate dice
            var originalFatePointCost = 0;
            var originalFatePointDice = 0;
            var originalFateRoll = 0;
            var fateModAdjustments = new List<int>();
            gameState.LockedActionCardFateRollSum = 0;
            gameState.LockedActionCardFateRoll = new List<int>();
            var diceRollModified = false;
            TargetState diceRollModifySource = null;
            // Only one of the four roll types is rolled per card. In every branch,
            // originalFatePointCost and originalFatePointDice hold the card's base value and dice
            // count for display. originalFateRoll first holds the raw sum and is then replaced by
            // the adjusted sum.
            var rollType = actionCard.DiceRollType;
            switch (rollType)
            {
                case DiceRollType.Fate:
                    // With ignoreFate no fate dice are rolled, and the fate list and sum stay
                    // empty and zero. The cost step further down is also skipped, so the locked
                    // total cost becomes 0.
                    if (ignoreFate)
                    {
                        gameState.LockedActionCardFateRoll = new List<int>();
                        gameState.LockedActionCardFateRollSum = 0;
                    }
                    else
                    {
                        originalFatePointCost = actionCard.FPs;
                        originalFatePointDice = actionCard.FPDice;
                        // GetDiceRoll returns one value per die. For example, a card with 2 fate
                        // points and 2 fate dice rolling [1, 3] gives a raw sum of 4.
                        var fateRoll = session.GetDiceRoll(originalFatePointDice);
                        originalFateRoll = 0;
                        for (var i = 0; i < fateRoll.Count; ++i)
                        {
                            originalFateRoll += fateRoll[i];
                        }

                        // The unmodified roll is shown first. If something changes the roll, a
                        // second ShowDiceRoll with the adjusted values is queued after the loop.
                        ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiceRoll(
                            gameState.ActiveCharacterId,
                            originalFatePointCost,
                            originalFatePointDice,
                            fateRoll,
                            originalFateRoll));

                        // ModifyDiceRoll fills fateModAdjustments from the raw roll and reports
                        // the card that changed it, if any. The stored roll is taken from that
                        // filled list, not from fateRoll.
                        diceRollModified = gameState.ModifyDiceRoll(
                            DiceRollType.Fate,
                            fateRoll,
                            fateModAdjustments,
                            out diceRollModifySource);

                        // The adjusted values become the locked fate roll. Their sum is what
                        // ModifyActionCost and DiscardForFate add to the card's base fate points.
                        gameState.LockedActionCardFateRoll.AddRange(fateModAdjustments);
                        gameState.LockedActionCardFateRollSum = 0;
                        for (var i = 0; i < gameState.LockedActionCardFateRoll.Count; ++i)
                        {
                            gameState.LockedActionCardFateRollSum += gameState.LockedActionCardFateRoll[i];
                        }

                        // From here on, originalFateRoll holds the adjusted sum, so the
                        // ModifyCostOnRoll check below sees the modified roll.
                        originalFateRoll = gameState.LockedActionCardFateRollSum;
                        GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, fateModAdjustments);
                    }

                    break;
                // Damage, range and target rolls follow the same pattern as fate: roll, show, let
                // GameState adjust, then store the adjusted list and its sum under the field for
                // that roll type.
                case DiceRollType.Damage:
                    originalFatePointCost = actionCard.Damage;
                    originalFatePointDice = actionCard.DamageDice;
                    var roll = session.GetDiceRoll(originalFatePointDice);
                    originalFateRoll = 0;
                    for (var i = 0; i < roll.Count; ++i)
                    {
                        originalFateRoll += roll[i];
                    }

                    ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiceRoll(
                        gameState.ActiveCharacterId,
                        originalFatePointCost,
                        originalFatePointDice,
                        roll,
                        originalFateRoll));

                    diceRollModified = gameState.ModifyDiceRoll(
                        DiceRollType.Damage,
                        roll,
                        fateModAdjustments,
                        out diceRollModifySource);

                    gameState.LockedActionCardDamageRoll.AddRange(fateModAdjustments);
                    gameState.LockedActionCardDamageRollSum = 0;
                    for (var i = 0; i < gameState.LockedActionCardDamageRoll.Count; ++i)
                    {
                        gameState.LockedActionCardDamageRollSum += gameState.LockedActionCardDamageRoll[i];
                    }

                    originalFateRoll = gameState.LockedActionCardDamageRollSum;
                    GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, fateModAdjustments);
                    break;
                // The adjusted range sum is later added to the card's range by
                // IsTargetOutsideNormalActionRange.
                case DiceRollType.Range:
                    originalFatePointCost = actionCard.Range;
                    originalFatePointDice = actionCard.RangeDice;
                    roll = session.GetDiceRoll(originalFatePointDice);
                    originalFateRoll = 0;
                    for (var i = 0; i < roll.Count; ++i)
                    {
                        originalFateRoll += roll[i];
                    }

                    ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiceRoll(
                        gameState.ActiveCharacterId,
                        originalFatePointCost,
                        originalFatePointDice,
                        roll,
                        originalFateRoll));

                    diceRollModified = gameState.ModifyDiceRoll(
                        DiceRollType.Range,
                        roll,
                        fateModAdjustments,
                        out diceRollModifySource);

                    gameState.LockedActionCardRangeRoll.AddRange(fateModAdjustments);
                    gameState.LockedActionCardRangeRollSum = 0;
                    for (var i = 0; i < gameState.LockedActionCardRangeRoll.Count; ++i)
                    {
                        gameState.LockedActionCardRangeRollSum += gameState.LockedActionCardRangeRoll[i];
                    }

                    originalFateRoll = gameState.LockedActionCardRangeRollSum;
                    GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, fateModAdjustments);

                    break;
                case DiceRollType.Targets:
                    // Target-count cards take their base count and dice from a
                    // DamageMultipleTargets special. This branch relies on the card's Special
                    // being of that type.
                    var damageMultipleTargets = actionCard.Special as DamageMultipleTargets;
                    originalFatePointCost = damageMultipleTargets.BaseTargets;
                    originalFatePointDice = damageMultipleTargets.TargetDice;
                    roll = session.GetDiceRoll(originalFatePointDice);
                    originalFateRoll = 0;
                    for (var i = 0; i < roll.Count; ++i)
                    {
                        originalFateRoll += roll[i];
                    }

                    ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiceRoll(
                        gameState.ActiveCharacterId,
                        originalFatePointCost,
                        originalFatePointDice,
                        roll,
                        originalFateRoll));

                    diceRollModified = gameState.ModifyDiceRoll(
                        DiceRollType.Targets,
                        roll,
                        fateModAdjustments,
                        out diceRollModifySource);

                    gameState.LockedActionCardTargetRoll.AddRange(fateModAdjustments);
                    gameState.LockedActionCardTargetRollSum = 0;
                    for (var i = 0; i < gameState.LockedActionCardTargetRoll.Count; ++i)
                    {
                        gameState.LockedActionCardTargetRollSum += gameState.LockedActionCardTargetRoll[i];
                    }

                    originalFateRoll = gameState.LockedActionCardTargetRollSum;
                    GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, fateModAdjustments);

                    break;
            }

            // When a modifier changed the roll, its source card is shown before the adjusted dice,
            // so the view explains the change in order.
            if (diceRollModified)
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(diceRollModifySource));
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiceRoll(
                    gameState.ActiveCharacterId,
                    originalFatePointCost,
                    originalFatePointDice,
                    fateModAdjustments,
                    originalFateRoll));
            }

            var totalFateCost = 0;
            // The cost passed to ModifyActionCost is the card's base fate points plus the adjusted
            // fate roll. For example, 2 FPs with a roll sum of 4 give 6, which modifiers for the
            // card's action type may then change.
            if (!ignoreFate)
            {
                TargetState out_source_1;
                
                var changedFateCost = gameState.ModifyActionCost(
                    actionCard.Type,
                    actionCard.FPs + gameState.LockedActionCardFateRollSum,
                    out totalFateCost,
                    out out_source_1);
                
                if (changedFateCost)
                {
                    ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(out_source_1));
                }
                
                // Cards with a ModifyCostOnRoll special recompute the cost from the card's base
                // value plus the adjusted roll sum of whichever roll type it uses.
                if (actionCard.Special is ModifyCostOnRoll)
                {
                    var modifyModifyCostOnRoll = actionCard.Special as ModifyCostOnRoll;
                    totalFateCost = modifyModifyCostOnRoll.AdjustCostBasedOnRoll(originalFateRoll + originalFatePointCost, totalFateCost);
                }
                
                // The FateDebt return comes before LockedActionCardTotalFateCost is assigned. On
                // that outcome, the stored total keeps the value it held before this call.
                if (totalFateCost > gameState.AvailableFate)
                {
                    return CardRollOutcome.FateDebt;
                }
            }

            gameState.LockedActionCardTotalFateCost = totalFateCost;

            // Valid targets are computed only once the cost is affordable. RuleCalculator keeps
            // the result, and HasValidTargets reads it straight afterwards.
            RuleCalculator.CalculateValidTargets(deckId, cardId);
            if (!RuleCalculator.HasValidTargets)
            {
                return CardRollOutcome.NoTargets;
            }

            return CardRollOutcome.Good;
        }

        /// <summary>
        /// Locks a card that is being discarded and, for fate-roll cards, rolls its fate dice
        /// through ModifyDiscardDiceRoll rather than the play-time modifiers. No dice are shown
        /// here. The caller displays the stored roll as part of the discard animation.
        /// </summary>
        public static CardRollOutcome LockDiscardCard(CharacterId deckId, int cardId)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            var actionCard = StaticData.CharacterDecks[(int)deckId].Cards[cardId];
            gameState.LockedActionCardDeckId = deckId;
            gameState.LockedActionCardId = cardId;

            // Calculate fate dice
            var fateModAdjustments = new List<int>();
            gameState.LockedActionCardFateRollSum = 0;
            gameState.LockedActionCardFateRoll = new List<int>();
            var diceRollModified = false;
            TargetState diceRollModifySource = null;
            var rollType = actionCard.DiceRollType;
            // Only the fate type rolls anything. Damage, range and target cards leave the freshly
            // reset fate list empty and its sum zero.
            switch (rollType)
            {
                case DiceRollType.Fate:
                    var fateRoll = session.GetDiceRoll(actionCard.FPDice);

                    diceRollModified = gameState.ModifyDiscardDiceRoll(
                        fateRoll,
                        fateModAdjustments,
                        out diceRollModifySource);

                    gameState.LockedActionCardFateRoll.AddRange(fateModAdjustments);
                    gameState.LockedActionCardFateRollSum = 0;
                    for (var i = 0; i < gameState.LockedActionCardFateRoll.Count; ++i)
                    {
                        gameState.LockedActionCardFateRollSum += gameState.LockedActionCardFateRoll[i];
                    }

                    GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, fateModAdjustments);

                    break;
                case DiceRollType.Damage:
                    break;
                case DiceRollType.Range:
                    break;
                case DiceRollType.Targets:
                    break;
            }

            if (diceRollModified)
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(diceRollModifySource));
            }

            // The total cost stays 0 here, so FateDebt comes back only when AvailableFate is
            // already below zero.
            var totalFateCost = 0;
            if (totalFateCost > gameState.AvailableFate)
            {
                return CardRollOutcome.FateDebt;
            }

            return CardRollOutcome.Good;
        }

        /// <summary>
        /// Turns a discarded hand card into fate for the active character. The gain is the card's
        /// base fate points, plus its rolled fate dice and any ModifyDiscardForFate obstacle
        /// adjustment. The card is then removed from the hand, and the fate gain, a talent step and
        /// a turn advance are passed to PlaySequencer.
        /// </summary>
        public static void DiscardForFate(DiscardHandCard message)
        {
            var characterDeck = StaticData.CharacterDecks[(int)message.DeckId];
            var actionCard = characterDeck.Cards[message.CardId];
            var gameState = Session.Instance.GameState;
            var gainFate = actionCard.FPs;

            // Dice are rolled only when the card has fate dice. If its DiceRollType is not Fate,
            // LockDiscardCard adds nothing and the sum read back is 0. For example, 1 FP with a
            // fate roll of [2, 1] gives 4.
            if (actionCard.FPDice > 0)
            {
                LockDiscardCard(message.DeckId, message.CardId);
                gainFate += gameState.LockedActionCardFateRollSum;
            }

            ModifyDiscardForFate modifyDiscardForFate;
            TargetState modifyDiscardForFateSource = null;
            // A ModifyDiscardForFate obstacle adds its FateAdjustment, which may be negative. The
            // target carrying that special is looked up separately so that its card can be shown.
            if (gameState.FindObstacle(out modifyDiscardForFate))
            {
                gameState.FindTargetWithSpecial<ModifyDiscardForFate>(out modifyDiscardForFateSource);
                gainFate += modifyDiscardForFate.FateAdjustment;
            }

            // The roll shown in the discard animation is the list left by the most recent lock.
            var discardForFateRoll = gameState.LockedActionCardFateRoll;

            GameLog.Instance.LogDiscardForFate(gameState.ActiveCharacterId, message.DeckId, message.CardId, gainFate);

            if (modifyDiscardForFateSource != null)
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(modifyDiscardForFateSource));
            }

            ViewSequencer.Instance.EnqueueState(new ViewState.ShowDiscardAction(gameState.ActiveCharacterId, message.DeckId, message.CardId, gainFate, discardForFateRoll));

            if (Session.Instance.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.UnfocusHandCard());
            }

            // The card leaves the hand only after the animations above are queued. The fate change
            // and talent step are staged, and the turn advance is queued last.
            DiscardCard(message.DeckId, message.CardId);
            PlaySequencer.Instance.StageState(new PlayState.AdjustAvailableFate(gainFate));
            PlaySequencer.Instance.StageState(new PlayState.ExecuteTalent());
            PlaySequencer.Instance.EnqueueState(new PlayState.AdvanceTurn());
        }

        /// <summary>
        /// Chooses the play state from the card and the target count. ActOnRow cards treat the
        /// first target id as the row. A single target uses the single-target state, and any other
        /// count, zero included, uses the multi-target state.
        /// </summary>
        public static void PlayCard(PlayHandCard message, bool ignoreCost = false)
        {
            var characterDeck = StaticData.CharacterDecks[(int)message.CharacterId];
            var actionCard = characterDeck.Cards[message.ActionId];
            var isActOnRow = actionCard.Special is MIMELIO.Card.ActOnRow;
            if (isActOnRow)
            {
                PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCardOnRow(message.CharacterId, message.ActionId, message.TargetIds[0], ignoreCost));
            }
            else if (message.TargetIds.Count == 1)
            {
                PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCard(message.CharacterId, message.ActionId, message.TargetIds[0], ignoreCost));
            }
            else
            {
                PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCardOnTargets(message.CharacterId, message.ActionId, message.TargetIds, ignoreCost));
            }
        }

        /// <summary>
        /// A SecondaryTarget of -1 marks a play with no adjacent target, which then goes through
        /// the ordinary single-target play state.
        /// </summary>
        public static void PlayCard(PlayHandCardOnTargetAndAdjacent message, bool ignoreCost = false)
        {
            if (message.SecondaryTarget == -1)
            {
                PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCard(
                    message.CharacterId,
                    message.ActionId,
                    message.PrimaryTarget,
                    ignoreCost));
            }
            else
            {
                PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCardOnTargetAndAdjacent(
                    message.CharacterId,
                    message.ActionId,
                    message.PrimaryTarget,
                    message.SecondaryTarget,
                    message.SecondaryDamage,
                    ignoreCost));
            }
        }

        /// <summary>
        /// Multi-target plays that come with damage are queued as a plain multi-target play
        /// carrying the target list.
        /// </summary>
        public static void PlayCard(PlayHandCardOnTargetsWithDamage message, bool ignoreCost = false)
        {
            PlaySequencer.Instance.EnqueueState(new PlayState.PlayActionCardOnTargets(
                message.CharacterId,
                message.ActionId,
                message.Targets,
                ignoreCost));
        }

        /// <summary>
        /// Tries to use the stunt of the character named in the message. Returns true only when the
        /// stunt's play state was staged.
        /// </summary>
        public static bool UseStunt(UseStunt message)
        {
            var characterDeck = StaticData.CharacterDecks[(int)message.CharacterId];
            var stunt = characterDeck.Stunt;
            TargetState entropyStateSource;
            // An EntropyCurse on any target blocks every stunt. The cursing card is shown instead,
            // and nothing else changes.
            if (Session.Instance.GameState.FindTargetWithSpecial<EntropyCurse>(out entropyStateSource))
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(entropyStateSource));
                return false;
            }

            // When the stunt's own rule refuses, the player is shown the cannot-be-played notice
            // and false is returned.
            if (stunt.CanBePlayedBy(message.CharacterId))
            {
                GameLog.Instance.LogUseStunt(Session.Instance.GameState.ActiveCharacterId, message.CharacterId);
                PlaySequencer.Instance.StageState(stunt.CreatePlayState(message.CharacterId));
                return true;
            }
            else
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.StuntCannotBePlayed());
            }

            return false;
        }

        /// <summary>
        /// Backs out of a stunt that was started, then restarts the current turn index. Molly's
        /// flags are reset only when her stunt was in use.
        /// </summary>
        public static void CancelStuntUse()
        {
            var gameState = Session.Instance.GameState;
            // Her StuntUsed flag, the face-up stunt card and IsMollyUsingStunt are all reset
            // together, so the view and the state match again.
            if (gameState.IsMollyUsingStunt)
            {
                var molly = gameState.GetCharacterForId(CharacterId.MollyCarpenter);
                molly.StuntUsed = false;
                ViewSequencer.Instance.StageState(new ViewState.FlipStuntCard(CharacterId.MollyCarpenter, false));
                gameState.IsMollyUsingStunt = false;
            }

            PlaySequencer.Instance.StageState(new PlayState.StartTurn(Session.Instance.GameState.TurnIdx, true));
        }

        /// <summary>
        /// Passing is shown, costs the passing side 1 fate and then advances the turn, in that
        /// queue order.
        /// </summary>
        public static void Passed(Passed message)
        {
            ViewSequencer.Instance.EnqueueState(new ViewState.ShowPass(message.CharacterId));
            PlaySequencer.Instance.EnqueueState(new PlayState.AdjustAvailableFate(-1));
            PlaySequencer.Instance.EnqueueState(new PlayState.AdvanceTurn());
        }

        /// <summary>
        /// GameState applies the healing, and the view is then given the target's resulting damage
        /// value rather than the amount healed.
        /// </summary>
        public static void HealTarget(TargetCard targetCard, TargetState targetState, int points)
        {
            var gameState = Session.Instance.GameState;
            gameState.ApplyHealing(targetCard, targetState, points);
            ViewSequencer.Instance.EnqueueState(new ViewState.ChangeTargetDamage(targetCard, targetState.Damage, false));
        }

        /// <summary>
        /// Applies damage, shows the new damage total, and removes the target if GameState reports
        /// it defeated. The defeat is logged before removal.
        /// </summary>
        public static void DamageTarget(TargetCard targetCard, TargetState targetState, int damage)
        {
            var gameState = Session.Instance.GameState;
            bool defeated;
            gameState.ApplyDamage(targetCard, targetState, damage, out defeated);
            ViewSequencer.Instance.EnqueueState(new ViewState.ChangeTargetDamage(targetCard, targetState.Damage, false));
            if (defeated)
            {
                GameLog.Instance.LogDefeatTarget(gameState.ActiveCharacterId, targetCard.Id);
                RemoveTarget(targetCard);
            }
        }

        /// <summary>
        /// Applies the same damage to every target in the list. All damage changes are applied and
        /// queued first, and defeated targets are removed in a second pass. Every damage animation
        /// therefore comes before any removal animation.
        /// </summary>
        public static void DamageTargetList(List<TargetState> targets, int damage)
        {
            var gameState = Session.Instance.GameState;
            var targetsToRemove = new List<TargetState>(targets.Count);
            for (var i = 0; i < targets.Count; ++i)
            {
                var targetState = targets[i];
                bool defeated;
                // Each target's static card is found in the book deck by the CardId stored on its
                // state.
                var targetCard = gameState.BookDeck.Cards[targetState.CardId];
                gameState.ApplyDamage(targetCard, targetState, damage, out defeated);
                ViewSequencer.Instance.EnqueueState(new ViewState.ChangeTargetDamage(targetCard, targetState.Damage, false));
                if (defeated)
                {
                    targetsToRemove.Add(targetState);
                }
            }

            for (var i = 0; i < targetsToRemove.Count; ++i)
            {
                var targetState = targetsToRemove[i];
                var targetCard = gameState.BookDeck.Cards[targetState.CardId];
                GameLog.Instance.LogDefeatTarget(gameState.ActiveCharacterId, targetCard.Id);
                RemoveTarget(targetCard);
            }
        }

        /// <summary>
        /// Takes the target off the board in GameState, then queues its removal with a count for
        /// the view.
        /// </summary>
        public static void RemoveTarget(TargetCard targetCard)
        {
            var gameState = Session.Instance.GameState;
            gameState.RemoveTarget(targetCard);
            var targetCardsRemaining = 0;
            // Foes report how many foes remain, and cases report how many are solved. Any other
            // target type reports 0.
            if (targetCard.Type == TargetType.Foe)
            {
                targetCardsRemaining = gameState.FoesRemaining;
            }
            else if (targetCard.Type == TargetType.Case)
            {
                targetCardsRemaining = gameState.CasesSolved.Count;
            }

            ViewSequencer.Instance.EnqueueState(new ViewState.RemoveTargetCard(
                targetCard,
                targetCardsRemaining));

            // A target's special gets its OnRemove hook only after the state change and the
            // removal animation have been queued.
            if (targetCard.Special != null)
            {
                targetCard.Special.OnRemove();
            }
        }

        /// <summary>
        /// Discards from the hand of whoever owns the active character's deck. FindOwnerOfDeck
        /// turns a character id into the player and character slots that hold its cards. deckId
        /// names the card's deck, which can differ from the active character.
        /// </summary>
        public static void DiscardCard(CharacterId deckId, int cardId)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            var characterId = gameState.ActiveCharacterId;
            int playerIdx, characterIdx;
            gameState.FindOwnerOfDeck(characterId, out playerIdx, out characterIdx);
            gameState.DiscardCard(playerIdx, characterIdx, deckId, cardId);
            var handSize = gameState.GetHandSize(playerIdx, characterIdx);

            ViewSequencer.Instance.EnqueueState(new ViewState.RemoveCardFromHand(
                characterId,
                deckId,
                cardId,
                handSize));
        }

        /// <summary>
        /// Works like DiscardCard, but for a named character instead of the active one.
        /// </summary>
        public static void DiscardPlayerCard(CharacterId discardCharacterId, CharacterId deckId, int cardId)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            int playerIdx, characterIdx;
            gameState.FindOwnerOfDeck(discardCharacterId, out playerIdx, out characterIdx);
            gameState.DiscardCard(playerIdx, characterIdx, deckId, cardId);
            var handSize = gameState.GetHandSize(playerIdx, characterIdx);

            ViewSequencer.Instance.EnqueueState(new ViewState.RemoveCardFromHand(
                discardCharacterId,
                deckId,
                cardId,
                handSize));
        }

        /// <summary>
        /// Moves the listed cards from the character's discards into their hand, resolving the
        /// owning slots with FindOwnerOfDeck. The hand is sorted before the view gets the full list
        /// and the new hand size.
        /// </summary>
        public static void DrawFromDiscardsToHand(CharacterId toCharacter, List<PlayerCardId> cards)
        {
            var gameState = Session.Instance.GameState;
            int playerIdx;
            int characterIdx;
            gameState.FindOwnerOfDeck(toCharacter, out playerIdx, out characterIdx);
            var characterId = gameState.GetCharacterId(playerIdx, characterIdx);
            var hand = gameState.GetHandForCharacterId(characterId);
            var discards = gameState.GetDiscardsForCharacterId(characterId);
            // Each card is added to the hand whether or not Remove found it in the discards.
            // Remove drops only the first equal entry.
            for (var i = 0; i < cards.Count; ++i)
            {
                var card = cards[i];
                hand.Add(card);
                discards.Remove(card);
                GameLog.Instance.LogDrawFromDiscards(characterId, card.DeckId, card.CardId);
            }

            // Sorting happens after all cards are added, so the hand count sent to the view
            // includes every drawn card.
            hand.Sort();
            ViewSequencer.Instance.EnqueueState(new ViewState.DrawCardsToHand(
                gameState.InProgress,
                playerIdx,
                characterIdx,
                cards.ToArray(),
                hand.Count));
        }

        /// <summary>
        /// Same move as the overload above, but the slots come straight from the given Turn and no
        /// owner lookup is made.
        /// </summary>
        public static void DrawFromDiscardsToHand(Turn toPlayer, List<PlayerCardId> cards)
        {
            var gameState = Session.Instance.GameState;
            var playerIdx = toPlayer.PlayerIdx;
            var characterIdx = toPlayer.CharacterIdx;
            var characterId = gameState.GetCharacterId(playerIdx, characterIdx);
            var hand = gameState.GetHandForCharacterId(characterId);
            var discards = gameState.GetDiscardsForCharacterId(characterId);
            for (var i = 0; i < cards.Count; ++i)
            {
                var card = cards[i];
                hand.Add(card);
                discards.Remove(card);
                GameLog.Instance.LogDrawFromDiscards(characterId, card.DeckId, card.CardId);
            }

            hand.Sort();
            ViewSequencer.Instance.EnqueueState(new ViewState.DrawCardsToHand(
                gameState.InProgress,
                playerIdx,
                characterIdx,
                cards.ToArray(),
                hand.Count));
        }

        /// <summary>
        /// Draws cards from one character's discards into another character's hand. Each card gets
        /// its own draw animation and log entry, followed by one hand update at the end.
        /// </summary>
        public static void DrawFromDiscardsToHand(
            CharacterId discardOwnerId,
            CharacterId toCharacterId,
            List<PlayerCardId> cards)
        {
            var gameState = Session.Instance.GameState;
            int playerIdx;
            int characterIdx;
            gameState.FindOwnerOfDeck(toCharacterId, out playerIdx, out characterIdx);
            var characterId = gameState.GetCharacterId(playerIdx, characterIdx);
            var hand = gameState.GetHandForCharacterId(characterId);

            int discardPlayerIdx;
            int discardCharacterIdx;
            gameState.FindOwnerOfDeck(discardOwnerId, out discardPlayerIdx, out discardCharacterIdx);
            var discards = gameState.GetDiscardsForCharacterId(discardOwnerId);
            for (var i = 0; i < cards.Count; ++i)
            {
                var card = cards[i];
                hand.Add(card);
                discards.Remove(card);

                // This per-card animation names both characters, so the view can show where each
                // card came from.
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDrawFromDiscardAction(
                    toCharacterId,
                    discardOwnerId,
                    card.DeckId,
                    card.CardId));

                GameLog.Instance.LogDrawFromOtherDiscards(characterId, discardOwnerId, card.DeckId, card.CardId);
            }

            hand.Sort();
            ViewSequencer.Instance.EnqueueState(new ViewState.DrawCardsToHand(
                gameState.InProgress,
                playerIdx,
                characterIdx,
                cards.ToArray(),
                hand.Count));
        }

        /// <summary>
        /// Ends a locked card's play when its targets can no longer be reached. The card is
        /// discarded, its cost is charged unless ignoreCost is set, a GainFateOnRangeRoll special
        /// gets to react, and the turn advances.
        /// </summary>
        public static void TargetsNoLongerReachable(CharacterId deckId, int cardId, bool ignoreCost = false)
        {
            var actionCard = StaticData.CharacterDecks[(int)deckId].Cards[cardId];
            var gameState = Session.Instance.GameState;
            // Despite the name, this is the amount charged: base fate points plus the locked fate
            // roll sum. For example, 2 FPs with a roll of 3 stage an adjustment of -5. Cost
            // modifiers and the stored total cost play no part here.
            var gainFate = actionCard.FPs;

            if (actionCard.FPDice > 0)
            {
                gainFate += gameState.LockedActionCardFateRollSum;
            }

            DiscardCard(deckId, cardId);
            if (!ignoreCost)
            {
                PlaySequencer.Instance.StageState(new PlayState.AdjustAvailableFate(-gainFate));
            }

            if (actionCard.Special != null)
            {
                // The special receives the card's id so it can read the roll locked for that card.
                if (actionCard.Special is GainFateOnRangeRoll)
                {
                    (actionCard.Special as GainFateOnRangeRoll).AdjustFateBasedOnRoll(new PlayerCardId(deckId, cardId));
                }
            }

            PlaySequencer.Instance.EnqueueState(new PlayState.AdvanceTurn());
        }

        /// <summary>
        /// Moves the card in the given slot to the last slot of the same row. For example, in a row
        /// of 5 the card at slot 1 goes to slot 4.
        /// </summary>
        public static void PushCardToEndOfRow(TargetRow row, int slot)
        {
            var card = Session.Instance.GameState.GetTargetState(row, slot);
            var endSlot = Session.Instance.GameState.GetRowLength(row) - 1;
            GameLog.Instance.LogMoveCard(Session.Instance.GameState.ActiveCharacterId, card.CardId, slot, endSlot);
            MoveCard(row, slot, row, endSlot);
        }

        /// <summary>
        /// Moves the card in GameState, then queues the animation with the same slots. The two
        /// calls must stay in step.
        /// </summary>
        public static void MoveCard(TargetRow row0, int slot0, TargetRow row1, int slot1)
        {
            Session.Instance.GameState.MoveCard(row0, slot0, row1, slot1);
            ViewSequencer.Instance.EnqueueState(new ViewState.MoveCard(row0, slot0, row1, slot1));
        }

        /// <summary>
        /// Swaps the two cards in GameState, and the view reuses its move animation with the swap
        /// flag set.
        /// </summary>
        public static void SwapCards(TargetRow row0, int slot0, TargetRow row1, int slot1)
        {
            Session.Instance.GameState.SwapCards(row0, slot0, row1, slot1);
            ViewSequencer.Instance.EnqueueState(new ViewState.MoveCard(row0, slot0, row1, slot1, true));
        }

        public static void MichaelTalentFired()
        {
            PlaySequencer.Instance.EnqueueState(new PlayState.DisarmTalent(CharacterId.MichaelCarpenter));
        }

        /// <summary>
        /// Replaces one of the locked card's stored rolls with new values, then recomputes the cost
        /// and targets the same way LockActionCard does. The card used is the one currently locked
        /// on GameState.
        /// </summary>
        public static CardRollOutcome ModifyActionRoll(DiceRollType rollType, List<int> newRoll)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            var actionCard = StaticData.CharacterDecks[(int)gameState.LockedActionCardDeckId].Cards[gameState.LockedActionCardId];

            // An empty newRoll leaves every stored roll as it was, but the cost and targets are
            // still recomputed. For example, [2, 4] sets the chosen roll's sum to 6.
            if (newRoll.Count != 0)
            {
                var total = 0;
                for (var i = 0; i < newRoll.Count; ++i)
                {
                    total += newRoll[i];
                }

                switch (rollType)
                {
                    case DiceRollType.Damage:
                        GameLog.Instance.LogModifyDiceRoll(
                            gameState.ActiveCharacterId,
                            gameState.LockedActionCardDamageRoll,
                            newRoll);
                        gameState.LockedActionCardDamageRoll.Clear();
                        gameState.LockedActionCardDamageRoll.AddRange(newRoll);
                        gameState.LockedActionCardDamageRollSum = total;
                        break;
                    case DiceRollType.Fate:
                        GameLog.Instance.LogModifyDiceRoll(
                            gameState.ActiveCharacterId,
                            gameState.LockedActionCardFateRoll,
                            newRoll);
                        gameState.LockedActionCardFateRoll.Clear();
                        gameState.LockedActionCardFateRoll.AddRange(newRoll);
                        gameState.LockedActionCardFateRollSum = total;
                        break;
                    case DiceRollType.Range:
                        GameLog.Instance.LogModifyDiceRoll(
                            gameState.ActiveCharacterId,
                            gameState.LockedActionCardRangeRoll,
                            newRoll);
                        gameState.LockedActionCardRangeRoll.Clear();
                        gameState.LockedActionCardRangeRoll.AddRange(newRoll);
                        gameState.LockedActionCardRangeRollSum = total;
                        break;
                    case DiceRollType.Targets:
                        GameLog.Instance.LogModifyDiceRoll(
                            gameState.ActiveCharacterId,
                            gameState.LockedActionCardTargetRoll,
                            newRoll);
                        gameState.LockedActionCardTargetRoll.Clear();
                        gameState.LockedActionCardTargetRoll.AddRange(newRoll);
                        gameState.LockedActionCardTargetRollSum = total;
                        break;
                }
            }

            TargetState out_source;

            // The cost is rebuilt from base fate points plus the current fate sum, so replacing a
            // damage roll leaves the fate part unchanged.
            var changedFateCost = gameState.ModifyActionCost(
                actionCard.Type,
                actionCard.FPs + gameState.LockedActionCardFateRollSum,
                out var totalFateCost,
                out out_source);

            if (changedFateCost)
            {
                ViewSequencer.Instance.EnqueueState(new ViewState.ShowDetailCard(out_source));
            }

            // Here, unlike in LockActionCard, the total is stored before the FateDebt check, so it
            // is recorded even when it cannot be paid.
            gameState.LockedActionCardTotalFateCost = totalFateCost;

            if (totalFateCost > gameState.AvailableFate)
            {
                return CardRollOutcome.FateDebt;
            }

            RuleCalculator.CalculateValidTargets(
                gameState.LockedActionCardDeckId,
                gameState.LockedActionCardId);

            if (!RuleCalculator.HasValidTargets)
            {
                return CardRollOutcome.NoTargets;
            }

            return CardRollOutcome.Good;
        }

        /// <summary>
        /// Uses up Molly's talent only if it is ready. The armed icon is turned off only on the
        /// client whose player is active.
        /// </summary>
        public static void MollyTalentFired(MollyTalentFired message)
        {
            var molly = Session.Instance.GameState.GetCharacterForId(CharacterId.MollyCarpenter);
            if (molly.TalentReady)
            {
                molly.TalentReady = false;
                ViewSequencer.Instance.EnqueueState(new ViewState.FlipTalentCard(CharacterId.MollyCarpenter, false));
                if (Session.Instance.ActivePlayerIsLocal)
                {
                    ViewSequencer.Instance.EnqueueState(new ViewState.EnableTalentArmedIcon(CharacterId.MollyCarpenter, false));
                }
            }
        }

        /// <summary>
        /// Builds a localized showdown line for the active character's deck. The key is
        /// "Showdown-Accidental-Singular" when the deck's Number is 1 and
        /// "Showdown-Accidental-Plural" otherwise, and it is formatted with the character's
        /// nickname.
        /// </summary>
        public static string GetAccidentalShowdownMessage()
        {
            var gameState = Session.Instance.GameState;
            var characterDeck = StaticData.CharacterDecks[(int)gameState.ActiveCharacterId];
            var pluralString = characterDeck.Number == 1 ? "Singular" : "Plural";
            var showdownString = LocalizationManager.GetString(StringDomain.UI, "Showdown-Accidental-" + pluralString);
            var characterName = LocalizationManager.GetString(
                StringDomain.CharDeck,
                characterDeck.StringKey + "-Nickname");
            return String.Format(showdownString, characterName);
        }

        /// <summary>
        /// Says whether an action type may target a card type. Combined action types such as
        /// AttackOrInvestigate match either of their parts, and combined target types accept both
        /// parts. Any pair not listed, including ActionType.Any, gives false.
        /// </summary>
        public static bool TargetTypeMatchesAction(TargetType targetType, ActionType actionType)
        {
            switch (targetType)
            {
                case TargetType.Obstacle:
                    return actionType == ActionType.Overcome || actionType == ActionType.OvercomeOrTakeAdvantage;
                case TargetType.Foe:
                    return actionType == ActionType.Attack || actionType == ActionType.AttackOrInvestigate;
                case TargetType.Case:
                    return actionType == ActionType.Investigate || actionType == ActionType.AttackOrInvestigate;
                case TargetType.Advantage:
                    return actionType == ActionType.TakeAdvantage || actionType == ActionType.OvercomeOrTakeAdvantage;
                case TargetType.AdvantageOrObstacle:
                    return actionType == ActionType.Overcome || actionType == ActionType.TakeAdvantage ||
                        actionType == ActionType.OvercomeOrTakeAdvantage;
                case TargetType.CaseOrFoe:
                    return actionType == ActionType.Attack || actionType == ActionType.Investigate ||
                        actionType == ActionType.AttackOrInvestigate;
            }

            return false;
        }

        /// <summary>
        /// Says whether a target lies beyond the action card's reach. Targets are counted from the
        /// bottom of their row, starting at 1. The card's range is changed by obstacles and the
        /// locked range roll and then compared with that position. A negative range after the
        /// limiter step means the target is never out of range.
        /// </summary>
        public static bool IsTargetOutsideNormalActionRange(int targetCardId, CharacterId deckId, int actionId)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            var actionCard = StaticData.CharacterDecks[(int)deckId].Cards[actionId];
            var range = actionCard.Range;
            TargetRow targetRow;
            int targetNumber;
            gameState.FindTargetCard(targetCardId, out targetRow, out targetNumber);
            // FindTargetCard gives a 0-based slot, so the bottom card is number 1.
            var targetNumberFromBottom = targetNumber + 1;

            // ModifyRange applies only to a positive range, to a matching action type or an Any
            // card, and only when the target is at or past MinRange. For example, range 3 with
            // adjustment 1 and MinRange 2, aimed at number 4, drops to 2. The result never goes
            // below 1.
            if (range > 0)
            {
                ModifyRange modifyRange;
                if (gameState.FindObstacle(out modifyRange))
                {
                    if (actionCard.Type == modifyRange.ActionType || actionCard.Type == ActionType.Any)
                    {
                        if (modifyRange.MinRange <= targetNumberFromBottom)
                        {
                            range = Math.Max(1, range - modifyRange.RangeAdjustment);
                        }
                    }
                }

                // Any positive range is held at 1 or more, whether or not ModifyRange applied.
                range = Math.Max(1, range);
            }

            ActionRangeLimiter actionRangeLimiter;
            if (gameState.FindObstacle(out actionRangeLimiter))
            {
                // A limiter matches the card's exact type, or a combined limiter type that covers
                // the card's single type. It caps a positive range and replaces a zero or negative
                // one.
                if (actionRangeLimiter.ActionType == actionCard.Type ||
                    (actionRangeLimiter.ActionType == ActionType.AttackOrInvestigate &&
                    (actionCard.Type == ActionType.Attack || actionCard.Type == ActionType.Investigate)) ||
                    (actionRangeLimiter.ActionType == ActionType.OvercomeOrTakeAdvantage &&
                    (actionCard.Type == ActionType.Overcome || actionCard.Type == ActionType.TakeAdvantage)))
                {
                    range = (range > 0) ? Math.Min(range, actionRangeLimiter.Range) : actionRangeLimiter.Range;
                }    
            }

            // A range still negative here counts as never out of reach.
            if (range < 0)
            {
                return false;
            }

            // The adjusted range roll is added last, and the result is held at 1 or more. For
            // example, range 0 with a roll sum of 2 gives 2, and a target at number 3 is then
            // outside.
            range += gameState.LockedActionCardRangeRollSum;
            if (range < 1)
            {
                range = 1;
            }

            return range < targetNumberFromBottom;
        }

        /// <summary>
        /// Says whether the character's owner could draw a card now, either from the draw pile or
        /// from a reshuffle of the discards. The locked action card is kept out of a reshuffle, so
        /// a single discard that is that card does not count.
        /// </summary>
        public static bool CanDrawCards(CharacterId characterId)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            int playerIdx;
            int characterIdx;
            gameState.FindOwnerOfDeck(characterId, out playerIdx, out characterIdx);
            var players = gameState.Players[playerIdx];
            var player = players.Characters[characterIdx];
            // Two or more discards always count, because at most one of them can be the locked
            // card.
            var hasCards = player.DrawPile.Count > 0;
            hasCards |= player.Discards.Count > 1;
            hasCards |= player.Discards.Count == 1 && (player.Discards[0].DeckId != gameState.LockedActionCardDeckId ||
                player.Discards[0].CardId != gameState.LockedActionCardId);
            return hasCards;
        }

        /// <summary>
        /// Draws one random card into the hand of the character in the given slots, refilling an
        /// empty draw pile from the discards first. Returns false, with an Undefined id and -1
        /// card, when nothing can be drawn.
        /// </summary>
        public static bool EnsureDrawPileAndDrawCard(int playerIdx, int characterIdx, out PlayerCardId draw)
        {
            var session = Session.Instance;
            var gameState = session.GameState;
            var playerList = gameState.Players[playerIdx];
            var player = playerList.Characters[characterIdx];
            // The given slots only select a character. The slots actually used are re-resolved
            // from that character's id, so cards go to whoever owns that deck.
            gameState.FindOwnerOfDeck(player.Id, out playerIdx, out characterIdx);
            playerList = gameState.Players[playerIdx];
            player = playerList.Characters[characterIdx];
            if (player.DrawPile.Count == 0)
            {
                var discardIdx = 0;
                // Every discard except the locked action card moves back to the draw pile. The
                // index advances only when a card is skipped, because RemoveAt shifts the
                // remaining cards down.
                while (discardIdx < player.Discards.Count)
                {
                    if (player.Discards[discardIdx].DeckId != gameState.LockedActionCardDeckId ||
                        player.Discards[discardIdx].CardId != gameState.LockedActionCardId)
                    {
                        player.DrawPile.Add(player.Discards[discardIdx]);
                        player.Discards.RemoveAt(discardIdx);
                    }
                    else
                    {
                        ++discardIdx;
                    }
                }
            }

            if (player.DrawPile.Count > 0)
            {
                // The card is chosen at random by the session, so the pile needs no shuffling. It
                // goes to the hand and leaves the pile.
                var drawIdx = session.GetRandom(0, player.DrawPile.Count);
                draw = player.DrawPile[drawIdx];
                player.Hand.Add(draw);
                player.DrawPile.RemoveAt(drawIdx);
                return true;
            }

            draw = new PlayerCardId(CharacterId.Undefined, -1);
            return false;
        }
    }
}
