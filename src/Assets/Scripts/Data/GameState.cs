/*
 * Holds the serializable state of one game session: setup options, players, fate and progress
 * counters, the locked action card with its dice rolls, the turn order, and two rows of target
 * cards. Each TargetState stores a CardId that indexes BookDeck.Cards, the deck chosen by BookId,
 * along with per-card Damage and an Inactive flag. Most queries scan both rows for the first
 * active card whose Special has a given type, and the cost, damage and dice modifiers and the
 * permission checks are built on that search. The private _obstacles list caches obstacle specials
 * and is kept in step by RegisterObstacles, DisableRow, EnableRow and RemoveTarget. When
 * NumberOfPlayers is 2, each player's hand and discards are kept on that player's first character.
 */
using System.Collections.Generic;
using UnityEngine;
using MIMELIO.Card;
using Environment = System.Environment;

// ReSharper disable once CheckNamespace
namespace MIMELIO.Data
{
    [System.Serializable]
    public class GameState
    {
        /// <summary>
        /// The seed is taken from Environment.TickCount when the object is constructed, so two
        /// states built at different moments get different seeds unless Seed is assigned
        /// afterwards.
        /// </summary>
        public int Seed = Environment.TickCount;
        public int RndIdx;
        public Difficulty Difficulty = Difficulty.Wizard;

        /// <summary>
        /// BookDeck casts this value to an index into StaticData.BookDecks, so any target lookup
        /// depends on BookId naming a deck that exists.
        /// </summary>
        public BookId BookId = BookId.Undefined;

        public GameType GameType;
        public bool SolitaireExtraCard;

        public Player[] Players;

        /// <summary>
        /// This count bounds the loop in HarryOrRandomSelected, while the lookups by character scan
        /// all of Players.Length. The value 2 switches hand, discard and owner lookups to the first
        /// character of each player.
        /// </summary>
        public int NumberOfPlayers = 1;

        public TableTalkMode TableTalkMode = TableTalkMode.Normal;
        public string Password = string.Empty;

        public SideJobsOptions SideJobsOptions = new SideJobsOptions();

        public bool IsTutorial;

        // Can be -1 if we use the random.
        public int HarryPlayer = -1;

        /// <summary>
        /// While this is false, IsCharacterActive reports no character as active.
        /// </summary>
        public bool InProgress;
        public bool InShowdown;
        /// <summary>
        /// RemoveTarget appends the ids of solved cases here. CheckVictory compares its count with
        /// FoesRemaining, and while it is empty, AlphasToTheRescue cards cannot be acted on or
        /// taken.
        /// </summary>
        public List<int> CasesSolved = new List<int>();

        public int AvailableFate;
        public int SpentFate;
        public int ShowdownIdx;
        public List<int> FoesDefeated = new List<int>();

        /// <summary>
        /// CountFoes adds to this value and RemoveTarget subtracts one for each defeated foe, so it
        /// only stays correct if CountFoes runs once from a zero start.
        /// </summary>
        public int FoesRemaining;
        public int ObstaclesRemoved;
        public int AdvantagesTaken;

        public CharacterId LockedActionCardDeckId;
        /// <summary>
        /// ClearLockedCard resets these sums to zero along with the roll lists.
        /// GetActionTargetDamage adds LockedActionCardDamageRollSum to the card's damage.
        /// </summary>
        public int LockedActionCardFateRollSum;
        public int LockedActionCardDamageRollSum;
        public int LockedActionCardRangeRollSum;
        public int LockedActionCardTotalFateCost;
        public int LockedActionCardTargetRollSum;

        public List<Turn> TurnOrder = new List<Turn>();
        public int TurnIdx = -1;
        /// <summary>
        /// A value of -1 means no player has been chosen yet. ActivePlayer and ActiveCharacterId
        /// index Players directly, so they throw until these indices are set.
        /// </summary>
        public int ActivePlayerIdx = -1;
        public int ActiveCharacterIdx = -1;

        public CharacterId ShowdownLead;

        /// <summary>
        /// The value -1 means no card is locked. ActionCardLocked tests for &gt;= 0, and
        /// FindAllActionModifiers tests for == -1 before it adds the modifiers that may not apply
        /// mid-action.
        /// </summary>
        public int LockedActionCardId = -1;
        public List<int> LockedActionCardFateRoll = new List<int>();
        public List<int> LockedActionCardDamageRoll = new List<int>();
        public List<int> LockedActionCardRangeRoll = new List<int>();
        public List<int> LockedActionCardTargetRoll = new List<int>();

        /// <summary>
        /// Used as the starting capacity of each row and as the loop bound in NumberOfCardsOfType.
        /// The lists themselves are not capped at this size.
        /// </summary>
        public const int MaxTargetSlots = 6;

        /// <summary>
        /// TargetRow0 holds the upper row. GetRow maps every other TargetRow value to TargetRow1.
        /// </summary>
        [SerializeField]
        List<TargetState> TargetRow0 = new List<TargetState>(MaxTargetSlots);
        [SerializeField]
        List<TargetState> TargetRow1 = new List<TargetState>(MaxTargetSlots);

        public bool IsMollyUsingStunt;
        public bool EarlyVictoryCheck;

        /// <summary>
        /// This field is private and has no SerializeField, so Unity does not serialize it.
        /// RegisterObstacles rebuilds it from the rows.
        /// </summary>
        List<TargetSpecial> _obstacles = new List<TargetSpecial>();

        #region Properties

        public bool ActionCardLocked
        {
            get { return LockedActionCardId >= 0; }
        }

        public BookDeck BookDeck
        {
            // The deck is looked up again on each read rather than stored.
            get { return StaticData.BookDecks[(int)BookId]; }
        }

        public bool HarryOrRandomSelected
        {
            get
            {
                // Only the first NumberOfPlayers entries are checked, even if Players is longer.
                for (int playerIdx = 0; playerIdx < NumberOfPlayers; ++playerIdx)
                {
                    if (Players[playerIdx].SelectedHarryOrRandom)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Get the id of the character that is currently doing a turn
        /// </summary>
        public CharacterId ActiveCharacterId
        {
            get
            {
                // Both indices must be valid. Before a turn starts they hold -1, and this throws.
                return Players[ActivePlayerIdx].Characters[ActiveCharacterIdx].Id;
            }
        }

        /// <summary>
        /// Get whether or not a character is allowed to make an action right now. (Remove the notion of
        /// players for enabling actions in Dresden sessions)
        /// </summary>
        /// <returns></returns>
        public bool IsCharacterActive(CharacterId characterId)
        {
            if (!InProgress)
            {
                // Games went reseted.
                return false;
            }
            else if (NumberOfPlayers == 2)
            {
                // In a two-player game, any character owned by the active player counts as active.
                // For example, if the active player holds two characters, both return true.
                for (int i = 0; i < ActivePlayer.Characters.Length; ++i)
                {
                    if (ActivePlayer.Characters[i].Id == characterId)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // With one player or more than two, only the single character whose turn it is
                // counts as active.
                return ActiveCharacterId == characterId;
            }
        }

        /// <summary>
        /// Get the active player
        /// </summary>
        public Player ActivePlayer
        {
            get { return Players[ActivePlayerIdx]; }
        }

        /// <summary>
        /// Is this a networked game?
        /// </summary>
        public bool IsNetworkGame
        {
            get
            {
                // Any GameType not listed here or in IsLocalGame is neither networked nor local.
                return GameType == GameType.Lan
                    || GameType == GameType.Online
                    || GameType == GameType.Direct;
            }
        }

        public bool IsLocalGame
        {
            get
            {
                return GameType == GameType.SimBot
                    || GameType == GameType.Hotseat;
            }
        }

        #endregion

        /// <summary>
        /// Clears the cache and adds the Special of every obstacle card in both rows, including
        /// inactive ones. Call it after the rows are filled and before FindObstacle or HasObstacle
        /// are used.
        /// </summary>
        public void RegisterObstacles()
        {
            _obstacles.Clear();
            BookDeck bookDeck = BookDeck;
            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                List<TargetState> row = GetRow(rowIdx);
                for (int states = 0; states < row.Count; ++states)
                {
                    // CardId must be a valid index into the current deck's card array.
                    TargetCard card = bookDeck.Cards[row[states].CardId];
                    if (card.Type == TargetType.Obstacle)
                    {
                        _obstacles.Add(card.Special);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every non-null state in the row inactive and removes its obstacle special from the
        /// cache. FindTargetWithSpecial then skips these cards until EnableRow runs.
        /// </summary>
        public void DisableRow(TargetRow row)
        {
            BookDeck bookDeck = BookDeck;
            List<TargetState> targets = GetRow(row);
            for (int i = 0; i < targets.Count; ++i)
            {
                TargetState state = targets[i];
                if (state != null)
                {
                    state.Inactive = true;

                    TargetCard card = bookDeck.Cards[state.CardId];
                    if (card.Type == TargetType.Obstacle)
                    {
                        _obstacles.Remove(card.Special);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses DisableRow: clears Inactive and adds the obstacle specials back into the cache.
        /// </summary>
        public void EnableRow(TargetRow row)
        {
            BookDeck bookDeck = BookDeck;
            List<TargetState> targets = GetRow(row);
            for (int i = 0; i < targets.Count; ++i)
            {
                TargetState state = targets[i];
                if (state != null)
                {
                    state.Inactive = false;

                    TargetCard card = bookDeck.Cards[state.CardId];
                    if (card.Type == TargetType.Obstacle)
                    {
                        _obstacles.Add(card.Special);
                    }
                }
            }
        }

        /// <summary>
        /// Replace the dice in the roll with any D6 replacements that should occur.
        /// </summary>
        /// <param name="roll">The original roll.</param>
        /// <param name="result">Place the actual result here.</param>
        /// <param name="modifierState">the state of the card modifying the dice, if there is any.</param>
        /// <returns></returns>
        public bool ModifyDiceRoll(DiceRollType type, List<int> roll, List<int> result, out TargetState modifierState)
        {
            // Result is cleared and filled with a copy of roll first, so it holds the full roll
            // even when nothing is replaced.
            bool modified = false;
            result.Clear();
            for (int i = 0; i < roll.Count; ++i)
            {
                result.Add(roll[i]);
            }
            // Only the first active ReplaceDice card is used, searching the upper row before the
            // lower row and each row in slot order. modifierState stays set even if the roll type
            // does not match, so callers should check the return value to learn whether anything
            // changed.
            FindTargetWithSpecial<ReplaceDice>(out modifierState);
            ReplaceDice modifier = (modifierState != null) ? BookDeck.Cards[modifierState.CardId].Special as ReplaceDice : null;

            if (modifierState != null)
            {
                if (modifier.DiceRollType == DiceRollType.All || modifier.DiceRollType == type)
                {
                    int replacementCount = 0;
                    for (int i = 0; i < result.Count; ++i)
                    {
                        // Dice are replaced from left to right. For example, with roll [1,3,1,1],
                        // OriginalDie cast to 1, ReplacementDie cast to 6 and NumberOfDice 2, the
                        // result is [6,3,6,1].
                        if (result[i] == (int)modifier.OriginalDie)
                        {
                            result[i] = (int)modifier.ReplacementDie;
                            modified = true;
                            ++replacementCount;

                            // A NumberOfDice of -1 means every matching die is replaced.
                            if (modifier.NumberOfDice != -1 && replacementCount == modifier.NumberOfDice)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return modified;
        }

        /// <summary>
        /// Follows the same copy-then-replace steps as ModifyDiceRoll. It applies only when the
        /// modifier's roll type is None or All and the modifier is not CostOnly.
        /// </summary>
        public bool ModifyDiscardDiceRoll(List<int> roll, List<int> result, out TargetState modifierState)
        {
            bool modified = false;
            result.Clear();
            for (int i = 0; i < roll.Count; ++i)
            {
                result.Add(roll[i]);
            }
            FindTargetWithSpecial<ReplaceDice>(out modifierState);
            ReplaceDice modifier = (modifierState != null) ? BookDeck.Cards[modifierState.CardId].Special as ReplaceDice : null;

            if (modifierState != null)
            {
                if (modifier.DiceRollType == DiceRollType.None ||
                    modifier.DiceRollType == DiceRollType.All)
                {
                    if (modifier.CostOnly == false)
                    {
                        int replacementCount = 0;
                        for (int i = 0; i < result.Count; ++i)
                        {
                            if (result[i] == (int)modifier.OriginalDie)
                            {
                                result[i] = (int)modifier.ReplacementDie;
                                modified = true;
                                ++replacementCount;

                                if (modifier.NumberOfDice != -1 && replacementCount == modifier.NumberOfDice)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return modified;
        }

        /// <summary>
        /// Find all the card states performing modifications on an action card. The
        /// given list is cleared and filled with them.
        /// </summary>
        /// <param name="actionCard"></param>
        /// <returns></returns>
        public void FindAllActionModifiers(ActionCard actionCard, ref List<TargetState> modifiers)
        {
            // The list is cleared first, so repeated calls with the same list do not pile up
            // entries.
            modifiers.Clear();

            TargetState state;
            // Each special type adds at most one state, because FindTargetWithSpecial returns only
            // the first match. The list order is cost, range blocker, value, dice, range limiter,
            // range, then the specials that apply only when no card is locked.
            if (FindTargetWithSpecial<ModifyActionCost>(out state))
            {
                var special = BookDeck.Cards[state.CardId].Special as ModifyActionCost;
                // Uses the same type-matching rule as ModifyActionCost, so the displayed modifiers
                // match the cost that is actually applied.
                if (special.ActionType == actionCard.Type
                    || special.ActionType == ActionType.Any
                    || (special.ActionType == ActionType.AttackOrInvestigate
                        && (actionCard.Type == ActionType.Attack || actionCard.Type == ActionType.Investigate))
                    || (special.ActionType == ActionType.OvercomeOrTakeAdvantage
                        && (actionCard.Type == ActionType.Overcome || actionCard.Type == ActionType.TakeAdvantage))
                    )
                {
                    modifiers.Add(state);
                }
            }

            TargetRow rangeBlockerRow;
            int rangeBlockerSlot;
            if (FindTargetWithSpecial<RangeBlocker>(out state))
            {
                // The blocker's slot index is compared with the action's greatest reach. For
                // example, Range 1 plus RangeDice 2 gives 3, which is greater than a blocker in
                // slot 2, so the blocker is listed.
                FindTargetCard(state.CardId, out rangeBlockerRow, out rangeBlockerSlot);

                if (actionCard.Type == ActionType.Attack || actionCard.Type == ActionType.Investigate)
                {
                    if (actionCard.Range + actionCard.RangeDice > rangeBlockerSlot)
                    {
                        modifiers.Add(state);
                    }
                }
            }

            if (FindTargetWithSpecial<ModifyActionValue>(out state))
            {
                var special = BookDeck.Cards[state.CardId].Special as ModifyActionValue;
                if (special.ActionType == actionCard.Type)
                {
                    modifiers.Add(state);
                }
            }
            // Dice replacement is only listed for actions that roll dice, and only when the roll
            // type matches or the modifier applies to All.
            if (actionCard.RequiresDiceRolls && FindTargetWithSpecial<ReplaceDice>(out state))
            {
                ReplaceDice replace = BookDeck.Cards[state.CardId].Special as ReplaceDice;
                if (replace.DiceRollType == DiceRollType.All || actionCard.DiceRollType == replace.DiceRollType)
                {
                    modifiers.Add(state);
                }
            }

            if (FindTargetWithSpecial<ActionRangeLimiter>(out state))
            {
                var special = BookDeck.Cards[state.CardId].Special as ActionRangeLimiter;
                // The limiter is listed when the action could reach past it. For example, a
                // limiter Range of 2 against Range 1 plus RangeDice 2 gives 2 < 3, so it is
                // listed.
                if (special.Range < actionCard.Range + actionCard.RangeDice
                    && actionCard.MatchesActionType(special.ActionType))
                {
                    Debug.LogFormat("Limiter type {0} matches action card type {1}",
                        special.ActionType,
                        actionCard.Type);
                    modifiers.Add(state);
                }
            }

            if (FindTargetWithSpecial<ModifyRange>(out state))
            {
                var special = BookDeck.Cards[state.CardId].Special as ModifyRange;
                if (actionCard.MatchesActionType(special.ActionType)
                    && actionCard.Range >= special.MinRange)
                {
                    modifiers.Add(state);
                }
            }

            // BEGIN: Things you can't do in the middle of an action
            if (LockedActionCardId == -1)
            {
                // These specials are only listed while no action card is locked.
                if (FindTargetWithSpecial<ModifyDiscardForFate>(out state))
                {
                    modifiers.Add(state);
                }
                if (FindTargetWithSpecial<RollToUseTalent>(out state))
                {
                    modifiers.Add(state);
                }
                if (FindTargetWithSpecial<NoDiscard>(out state))
                {
                    modifiers.Add(state);
                }
                // NoTalentHarry applies when Harry is active and MichaelsDoubt applies otherwise,
                // which matches the split in IsTalentBlockedByObstacle.
                if (IsCharacterActive(CharacterId.HarryDresden))
                {
                    if (FindTargetWithSpecial<NoTalentHarry>(out state))
                    {
                        modifiers.Add(state);
                    }
                }
                else
                {
                    if (FindTargetWithSpecial<MichaelsDoubt>(out state))
                    {
                        modifiers.Add(state);
                    }
                }
            }
            // END
        }

        public void ComputeActionCostRange(ActionCard actionCard, out int minCost, out int maxCost)
        {
            // The range spans the fate dice around the base cost, and both ends pass through the
            // same cost modifier. For example, FPs 3, FPDice 1 and FateAdjustment -1 give min 1
            // and max 3. The results are not clamped and can go below zero.
            minCost = actionCard.FPs - actionCard.FPDice;
            maxCost = actionCard.FPs + actionCard.FPDice;

            TargetState tmp = null;
            ModifyActionCost(actionCard.Type, minCost, out minCost, out tmp);
            ModifyActionCost(actionCard.Type, maxCost, out maxCost, out tmp);
        }

        /// <summary>
        /// Unlike the dice methods, this sets modifier to null when the card's action type does not
        /// match, so a non-null modifier always means the adjustment was applied.
        /// </summary>
        public bool ModifyActionCost(ActionType type, int cost, out int result, out TargetState modifier)
        {
            result = cost;

            bool modified = false;
            FindTargetWithSpecial<ModifyActionCost>(out modifier);
            ModifyActionCost actionModifier = (modifier != null) ? BookDeck.Cards[modifier.CardId].Special as ModifyActionCost : null;
            if (actionModifier != null)
            {
                if (actionModifier.ActionType == type
                    || actionModifier.ActionType == ActionType.Any
                    || (actionModifier.ActionType == ActionType.AttackOrInvestigate
                        && (type == ActionType.Attack || type == ActionType.Investigate))
                    || (actionModifier.ActionType == ActionType.OvercomeOrTakeAdvantage
                        && (type == ActionType.Overcome || type == ActionType.TakeAdvantage))
                    )
                {
                    result += actionModifier.FateAdjustment;
                    modified = true;
                }
                else
                {
                    modifier = null;
                }
            }

            return modified;
        }

        /// <summary>
        /// Find any registered obstacle of the type specified by T.
        /// </summary>
        /// <typeparam name="T">The specific TargetSpecial type.</typeparam>
        /// <param name="obstacle">Returns the obstacle.</param>
        /// <returns>Whether or not a card with the specified obstacle is on the board</returns> 
        public bool FindObstacle<T>(out T obstacle) where T : TargetSpecial
        {
            // Returns the first cached obstacle of type T. It reads only the cache and does not
            // check whether the card is inactive.
            for (int i = 0; i < _obstacles.Count; ++i)
            {
                if (_obstacles[i] is T)
                {
                    obstacle = _obstacles[i] as T;
                    return true;
                }
            }

            obstacle = null;
            return false;
        }

        /// <summary>
        /// Determines whether an active obstacle of type T is on the board.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool HasObstacle<T>() where T : TargetSpecial
        {
            // True only if T is in the cache and an active card with a T special is also on the
            // board. The board check gives the same answer for every cache entry it is run
            // against.
            for (int i = 0; i < _obstacles.Count; ++i)
            {
                TargetState state;
                if ((_obstacles[i] is T) && FindTargetWithSpecial<T>(out state))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find any targets that have a special specified by T.
        /// </summary>
        /// <typeparam name="T">The specific TargetSpecial type.</typeparam>
        /// <param name="targetState">Returns the target's state.</param>
        /// <returns>Whether or not a card with the specified special is on the board</returns>
        public bool FindTargetWithSpecial<T>(out TargetState targetState) where T : TargetSpecial
        {
            // A null entry ends the scan of that row. The upper row is searched fully before the
            // lower row, and inactive cards are skipped.
            for (int i = 0; i < TargetRow0.Count; ++i)
            {
                TargetState state = TargetRow0[i];
                if (state == null)
                {
                    break;
                }
                if (!state.Inactive && BookDeck.Cards[state.CardId].Special is T)
                {
                    targetState = state;
                    return true;
                }
            }
            for (int i = 0; i < TargetRow1.Count; ++i)
            {
                TargetState state = TargetRow1[i];
                if (state == null)
                {
                    break;
                }
                if (!state.Inactive && BookDeck.Cards[state.CardId].Special is T)
                {
                    targetState = state;
                    return true;
                }
            }

            targetState = null;
            return false;
        }

        /// <summary>
        /// While a WintersWrath card is active, only targets in that card's own row can be
        /// affected. Without one, every target can be affected.
        /// </summary>
        public bool CanAffectTarget(TargetState target)
        {
            TargetState state;
            // Cards outside that row are protected from being affected
            if (FindTargetWithSpecial<WintersWrath>(out state))
            {
                int idx;
                TargetRow mollyRow;
                FindTargetCard(state.CardId, out mollyRow, out idx);

                TargetRow targetRow;
                // If the target is not on the board, FindTargetCard reports the upper row, so such
                // a target counts as being in the upper row.
                FindTargetCard(target.CardId, out targetRow, out idx);

                if (targetRow != mollyRow)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks run in this order: row restriction, range blocking for attacks and
        /// investigations, protection by other cards, AlphasToTheRescue before any case is solved,
        /// BlockedByAllTypeCard while an active card of the named type remains, and finally the
        /// card's own rule.
        /// </summary>
        public bool CanTargetBeActedOnBy(TargetState targetState, CharacterId characterId, ActionCard action, int currentDamage)
        {
            if (!CanAffectTarget(targetState))
            {
                return false;
            }

            if (action.Type == ActionType.Attack || action.Type == ActionType.Investigate)
            {
                if (IsRangeBlocked(targetState))
                {
                    return false;
                }
            }

            // The deck is read through Session.Instance.GameState rather than this instance, so
            // this method assumes it is running on the session's state.
            var targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];

            // Despite its name, protect is true when the target may be acted on, and each later
            // step can only turn it false.
            bool protect = !IsProtectedBy(targetCard.ProtectedBy);
            protect = protect && !(targetCard.Special is AlphasToTheRescue
                            && CasesSolved.Count == 0);
            protect = protect && !(targetCard.Special is BlockedByAllTypeCard
                            && NumberOfCardsOfType(((BlockedByAllTypeCard)targetCard.Special).TargetCardType) > 0);
            // The last argument tells the card whether this action is the one currently locked.
            protect = protect && targetCard.CanBeActedOnBy(characterId, action, currentDamage, LockedActionCardId == action.Id);

            return protect;
        }

        /// <summary>
        /// Unlike CanTargetBeActedOnBy, range blocking applies here whatever the action type, and
        /// AlphasToTheRescue is not checked.
        /// </summary>
        public bool CanTargetBeDamagedByEffect(TargetState targetState, CharacterId characterId, int currentDamage, int damageToApply = 1)
        {
            if (!CanAffectTarget(targetState))
            {
                return false;
            }

            if (IsRangeBlocked(targetState))
            {
                return false;
            }

            var targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];

            bool protect = !IsProtectedBy(targetCard.ProtectedBy);
            protect = protect && targetCard.CanBeDamagedByEffect(characterId, currentDamage, damageToApply);
            protect = protect && !(targetCard.Special is BlockedByAllTypeCard
                            && NumberOfCardsOfType(((BlockedByAllTypeCard)targetCard.Special).TargetCardType) > 0);

            return protect;
        }

        /// <summary>
        /// Taking a target skips range blocking but applies the same protection, AlphasToTheRescue
        /// and BlockedByAllTypeCard checks as acting on it.
        /// </summary>
        public bool CanTargetBeTakenBy(TargetState targetState, CharacterId characterId)
        {
            if (!CanAffectTarget(targetState))
            {
                return false;
            }

            var targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];

            bool protect = !IsProtectedBy(targetCard.ProtectedBy);
            protect = protect && !(targetCard.Special is AlphasToTheRescue
                            && CasesSolved.Count == 0);
            protect = protect && !(targetCard.Special is BlockedByAllTypeCard
                            && NumberOfCardsOfType(((BlockedByAllTypeCard)targetCard.Special).TargetCardType) > 0);
            protect = protect && targetCard.CanBeTakenBy(characterId);

            return protect;
        }

        /// <summary>
        /// Healing is limited only by the WintersWrath row rule and the card's own rule. Protectors
        /// are ignored.
        /// </summary>
        public bool CanTargetBeHealedByEffect(TargetState targetState, int currentDamage)
        {
            if (!CanAffectTarget(targetState))
            {
                return false;
            }

            var targetCard = Session.Instance.GameState.BookDeck.Cards[targetState.CardId];

            bool protect = targetCard.CanBeHealedByEffect(currentDamage);

            return protect;
        }

        /// <summary>
        /// A target is blocked if any card in an earlier slot of its row has a RangeBlocker
        /// special, whether or not that card is inactive. A target that is not found gets slot -1,
        /// so the loop never runs and the result is false.
        /// </summary>
        public bool IsRangeBlocked(TargetState targetState)
        {
            TargetRow row;
            int slot;
            Session.Instance.GameState.FindTargetCard(targetState.CardId, out row, out slot);

            List<TargetState> rowStates = GetRow(row);
            for (int idx = 0; idx < slot; ++idx)
            {
                TargetSpecial special = Session.Instance.GameState.BookDeck.Cards[rowStates[idx].CardId].Special;
                if (special is RangeBlocker)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The adjustment applies only on an exact action-type match, and modifierState is cleared
        /// otherwise. The result is not clamped.
        /// </summary>
        public int ModifyAnyDamage(ActionType type, int baseDamage, out TargetState modifierState)
        {
            int value = baseDamage;
            if (FindTargetWithSpecial<ModifyActionValue>(out modifierState))
            {
                var calcState = BookDeck.Cards[modifierState.CardId].Special as ModifyActionValue;
                if (calcState.ActionType == type)
                {
                    value += calcState.ValueAdjustment;
                }
                else
                {
                    modifierState = null;
                }
            }

            return value;
        }

        public int ModifyTargetDamage(CharacterId characterId, ActionCard actionCard, TargetCard targetCard, int baseDamage)
        {
            int value = baseDamage;

            // Only a card whose own Special is ModifyHarryActionValue changes the damage, and only
            // while Harry is active. The final value never goes below zero.
            if (IsCharacterActive(CharacterId.HarryDresden))
            {
                ModifyHarryActionValue modifyHarryActionValue = targetCard.Special as ModifyHarryActionValue;
                if (modifyHarryActionValue != null)
                {
                    value += modifyHarryActionValue.ValueAdjustment;
                }
            }

            return Mathf.Max(value, 0);
        }

        /// <summary>
        /// The base damage comes from the card's Damage, unless its Special is DamageEachRow or
        /// DamageMultipleTargets. It then passes through ModifyAnyDamage, gains the locked damage
        /// roll sum and finally gets the Harry adjustment. For example, 2 - 1 + 3 - 1 = 3.
        /// </summary>
        public int GetActionTargetDamage(CharacterId characterId, ActionCard actionCard, TargetCard targetCard, out TargetState obstacle)
        {
            int damage = actionCard.Damage;
            if (actionCard.Special is DamageEachRow)
            {
                damage = (actionCard.Special as DamageEachRow).DamageAmount;
            }
            else if (actionCard.Special is DamageMultipleTargets)
            {
                damage = (actionCard.Special as DamageMultipleTargets).Damage;
            }

            damage = ModifyAnyDamage(actionCard.Type, damage, out obstacle);

            return Mathf.Max(ModifyTargetDamage(characterId, actionCard, targetCard, damage + LockedActionCardDamageRollSum), 0);
        }

        public int GetActionRowTargetDamage(CharacterId characterId, ActionCard actionCard, TargetCard targetCard, out TargetState obstacle)
        {
            // Special must be an ActOnRow, or the cast throws. Unlike GetActionTargetDamage, no
            // locked damage roll sum is added.
            int damage = ModifyAnyDamage(actionCard.Type, ((ActOnRow)actionCard.Special).DamageAmount, out obstacle);
            damage = ModifyTargetDamage(characterId, actionCard, targetCard, damage);

            return Mathf.Max(damage, 0);
        }

        public int GetActionRowDamage(ActionCard actionCard, out TargetState obstacle)
        {
            // Same row amount and type modifier as GetActionRowTargetDamage, but without any
            // target-specific adjustment.
            return Mathf.Max(ModifyAnyDamage(actionCard.Type, ((ActOnRow)actionCard.Special).DamageAmount, out obstacle), 0);
        }

        /// <summary>
        /// Resets every locked-card field together, so afterwards ActionCardLocked is false and all
        /// roll lists and sums are empty.
        /// </summary>
        public void ClearLockedCard()
        {
            LockedActionCardDeckId = CharacterId.Undefined;
            LockedActionCardId = -1;
            LockedActionCardFateRoll.Clear();
            LockedActionCardDamageRoll.Clear();
            LockedActionCardRangeRoll.Clear();
            LockedActionCardTargetRoll.Clear();
            LockedActionCardFateRollSum = 0;
            LockedActionCardDamageRollSum = 0;
            LockedActionCardRangeRollSum = 0;
            LockedActionCardTargetRollSum = 0;
            LockedActionCardTotalFateCost = 0;
        }

        public void DiscardCard(int playerIdx, int characterIdx, CharacterId deckId, int cardId)
        {
            // In a two-player game, every discard goes to the first character, whatever
            // characterIdx is passed.
            if (NumberOfPlayers == 2)
            {
                DiscardCard(Players[playerIdx].Characters[0], deckId, cardId);
            }
            else
            {
                DiscardCard(Players[playerIdx].Characters[characterIdx], deckId, cardId);
            }
        }

        /// <summary>
        /// The discard is logged before the lists change. It is added to the discards, and then the
        /// first equal entry is removed from the hand.
        /// </summary>
        void DiscardCard(Character character, CharacterId deckId, int cardId)
        {
            GameLog.Instance.LogDiscardCard(character.Id, deckId, cardId);

            PlayerCardId playerCard = new PlayerCardId(deckId, cardId);
            character.Discards.Add(playerCard);
            character.Hand.Remove(playerCard);
        }

        public int GetHandSize(int playerIdx, int characterIdx)
        {
            if (NumberOfPlayers == 2)
            {
                return Players[playerIdx].Characters[0].Hand.Count;
            }
            else
            {
                return Players[playerIdx].Characters[characterIdx].Hand.Count;
            }
        }

        /// <summary>
        /// Both outputs stay -1 when no character has this id. In a two-player game, characterIdx
        /// is reported as 0 even when the match is a later character, which matches where hands are
        /// stored.
        /// </summary>
        public void FindOwnerOfDeck(CharacterId deckId, out int playerIdx, out int characterIdx)
        {
            playerIdx = -1;
            characterIdx = -1;
            for (int i = 0; i < Players.Length; ++i)
            {
                Player player = Players[i];
                for (int j = 0; j < player.Characters.Length; ++j)
                {
                    Character character = player.Characters[j];
                    if (character.Id == deckId)
                    {
                        playerIdx = i;
                        if (NumberOfPlayers == 2)
                        {
                            characterIdx = 0;
                        }
                        else
                        {
                            characterIdx = j;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no character has this id, so callers such as TalentForCharacterIsReady
        /// need the id to be present.
        /// </summary>
        public Character GetCharacterForId(CharacterId id)
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                Player player = Players[i];
                for (int j = 0; j < player.Characters.Length; ++j)
                {
                    Character character = player.Characters[j];
                    if (character.Id == id)
                    {
                        return character;
                    }
                }
            }
            return null;
        }

        public CharacterId GetCharacterId(int playerIdx, int characterIdx = 0)
        {
            // A negative player index gives Undefined instead of throwing. characterIdx defaults
            // to the first character.
            if (playerIdx < 0)
                return CharacterId.Undefined;
            return Players[playerIdx].Characters[characterIdx].Id;
        }

        public Player GetPlayerForCharacterId(CharacterId id)
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                Player player = Players[i];
                for (int j = 0; j < player.Characters.Length; ++j)
                {
                    Character character = player.Characters[j];
                    if (character.Id == id)
                    {
                        return player;
                    }
                }
            }
            return null;
        }

        public List<PlayerCardId> GetHandForCharacterId(CharacterId id)
        {
            // In a two-player game, this returns the owning player's first-character hand, which
            // is shared by all that player's characters. The id must belong to some player, or the
            // lookup returns null and this throws.
            if (NumberOfPlayers == 2)
            {
                return GetPlayerForCharacterId(id).Characters[0].Hand;
            }
            else
            {
                return GetCharacterForId(id).Hand;
            }
        }

        public List<PlayerCardId> GetDiscardsForCharacterId(CharacterId id)
        {
            if (NumberOfPlayers == 2)
            {
                return GetPlayerForCharacterId(id).Characters[0].Discards;
            }
            else
            {
                return GetCharacterForId(id).Discards;
            }
        }

        public void InitTalents()
        {
            // init talents
            for (int i = 0; i < Players.Length; ++i)
            {
                Player player = Players[i];
                for (int j = 0; j < player.Characters.Length; ++j)
                {
                    Character character = player.Characters[j];
                    // A talent starts ready unless its static data says it needs to be readied
                    // first.
                    character.TalentReady = !StaticData.CharacterDecks[(int)character.Id].Talent.RequiresReady;
                }
            }
        }

        /// <summary>
        /// Harry is checked for NoTalentHarry and every other character for MichaelsDoubt.
        /// FindTargetWithSpecial already skips inactive cards.
        /// </summary>
        public bool IsTalentBlockedByObstacle(CharacterId characterId, out TargetState obstacle)
        {
            bool found = false;
            if (characterId == CharacterId.HarryDresden)
            {
                found = FindTargetWithSpecial<NoTalentHarry>(out obstacle);
                if (found)
                {
                    found = !obstacle.Inactive;
                }
            }
            else
            {
                found = FindTargetWithSpecial<MichaelsDoubt>(out obstacle);
                if (found)
                {
                    found = !obstacle.Inactive;
                }
            }
            return found;
        }

        public bool RollRequiredForTalent
        {
            // Because HasObstacle is used, this needs the special both in the obstacle cache and
            // on an active card.
            get { return HasObstacle<RollToUseTalent>(); }
        }

        public bool TalentForCharacterIsReady(CharacterId characterId)
        {
            Character character = GetCharacterForId(characterId);
            return character.TalentReady;
        }

        /// <summary>
        /// Inactive cards count too. The scan stops at the first card of the type.
        /// </summary>
        public bool TargetsRemainOfType(TargetType targetType)
        {
            TargetCard[] cards = BookDeck.Cards;
            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                List<TargetState> row = GetRow(rowIdx);
                for (int slotIdx = 0; slotIdx < row.Count; ++slotIdx)
                {
                    if (cards[row[slotIdx].CardId].Type == targetType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any card in either row, active or inactive, has an id in the set. A null set
        /// means nothing protects the card.
        /// </summary>
        public bool IsProtectedBy(HashSet<int> protectors)
        {
            if (protectors == null)
            {
                return false;
            }

            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                List<TargetState> row = GetRow(rowIdx);
                for (int slotIdx = 0; slotIdx < row.Count; ++slotIdx)
                {
                    if (protectors.Contains(row[slotIdx].CardId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When the card is missing, this returns null with row Upper and slot -1, so callers must
        /// check slot before indexing.
        /// </summary>
        public TargetState FindTargetCard(int cardId, out TargetRow row, out int slot)
        {
            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                List<TargetState> rowStates = GetRow(rowIdx);
                for (int slotIdx = 0; slotIdx < rowStates.Count; ++slotIdx)
                {
                    if (rowStates[slotIdx].CardId == cardId)
                    {
                        row = (TargetRow)rowIdx;
                        slot = slotIdx;
                        return rowStates[slotIdx];
                    }
                }
            }

            row = TargetRow.Upper;
            slot = -1;
            return null;
        }

        public TargetState FindTargetState(int cardId)
        {
            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                List<TargetState> rowStates = GetRow(rowIdx);
                for (int slotIdx = 0; slotIdx < rowStates.Count; ++slotIdx)
                {
                    if (rowStates[slotIdx].CardId == cardId)
                    {
                        return rowStates[slotIdx];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An out-of-range slot returns null instead of throwing. NumberOfCardsOfType relies on
        /// this when it loops to MaxTargetSlots.
        /// </summary>
        public TargetState GetTargetState(TargetRow targetRow, int slot)
        {
            List<TargetState> rowStates = GetRow(targetRow);
            if (slot >= rowStates.Count || slot < 0)
            {
                return null;
            }

            return rowStates[slot];
        }

        public TargetState GetTargetState(int row, int slot)
        {
            return GetTargetState((TargetRow)row, slot);
        }

        public void AddTargetState(TargetRow row, int cardId)
        {
            GetRow(row).Add(new TargetState(cardId));
        }

        public void ApplyHealing(TargetCard targetCard, TargetState targetState, int points)
        {
            // Damage never drops below zero. For example, damage 2 healed by 5 becomes 0.
            targetState.Damage = Mathf.Max(0, targetState.Damage - points);
        }

        /// <summary>
        /// Damage adds up over calls, and defeated is set once the total reaches the card's Value.
        /// For example, Value 4 hit for 3 and then 2 gives 5, which is defeated. The card is not
        /// removed here.
        /// </summary>
        public void ApplyDamage(TargetCard targetCard, TargetState targetState, int damage, out bool defeated)
        {
            targetState.Damage += damage;
            if (targetState.Damage >= targetCard.Value)
            {
                defeated = true;
            }
            else
            {
                defeated = false;
            }
        }

        public void RemoveTarget(TargetCard card)
        {
            TargetRow row;
            int slot;
            // The lookup runs before anything changes, so BeforeRemove sees the card still in its
            // row and slot.
            TargetState state = FindTargetCard(card.Id, out row, out slot);
            List<TargetState> targetRow = GetRow(row);

            if (card.Special != null)
            {
                card.Special.BeforeRemove(state, row, slot);
            }
            // The counters change even when the card could not be found on the board.
            switch (card.Type)
            {
                case TargetType.Foe:
                    FoesDefeated.Add(card.Id);
                    --FoesRemaining;
                    break;
                case TargetType.Case:
                    CasesSolved.Add(card.Id);
                    break;
                case TargetType.Obstacle:
                    // Only the first equal special is removed from the obstacle cache.
                    _obstacles.Remove(card.Special);
                    ++ObstaclesRemoved;
                    break;
                case TargetType.Advantage:
                    ++AdvantagesTaken;
                    break;
            }

            // A missing card has slot -1, so it is logged as an error instead of removing a card
            // from the upper row.
            if (slot >= 0 && slot < targetRow.Count)
            {
                targetRow.RemoveAt(slot);
            }
            else
            {
                Debug.LogErrorFormat("Cannot remove card {0} from row {1} slot {2}",
                    card.Id, row, slot);
            }
        }

        public bool PlaysCharacter(int playerIdx, CharacterId characterId)
        {
            return Players[playerIdx].PlaysCharacter(characterId);
        }

        /// <summary>
        /// Returns the CharacterId that corresponds to the active player
        /// index.
        /// </summary>
        /// <param name="turnIdx">Index of the player in the TurnOrder list.</param>
        /// <returns>The CharacterId of that player's associated character.</returns>
        public CharacterId GetCharacterIdForTurnIdx(int turnIdx)
        {
            // turnIdx must index TurnOrder, and the stored player and character indices must be
            // valid.
            Turn turn = TurnOrder[turnIdx];
            return Players[turn.PlayerIdx].Characters[turn.CharacterIdx].Id;
        }

        /// <summary>
        /// Returns -1 when the character has no entry in TurnOrder. In a two-player game,
        /// FindOwnerOfDeck reports characterIdx 0, so only a turn entry with CharacterIdx 0 can
        /// match.
        /// </summary>
        public int GetTurnIdxForCharacterId(CharacterId characterId)
        {
            int playerIdx, characterIdx;
            FindOwnerOfDeck(characterId, out playerIdx, out characterIdx);
            for (int i = 0; i < TurnOrder.Count; ++i)
            {
                if (TurnOrder[i].PlayerIdx == playerIdx)
                {
                    if (TurnOrder[i].CharacterIdx == characterIdx)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds every foe card in both rows, including inactive ones, to the current count without
        /// resetting it first.
        /// </summary>
        public void CountFoes()
        {
            for (int rowIdx = 0; rowIdx < Constants.TargetRows; ++rowIdx)
            {
                var row = GetRow(rowIdx);
                for (int slotIdx = 0; slotIdx < row.Count; ++slotIdx)
                {
                    if (BookDeck.Cards[row[slotIdx].CardId].Type == TargetType.Foe)
                    {
                        ++FoesRemaining;
                    }
                }
            }
        }

        public bool CheckVictory()
        {
            TargetState kemmler;
            // While an active TheWordOfKemmler card is on the board, the game cannot be won.
            if (FindTargetWithSpecial<TheWordOfKemmler>(out kemmler))
            {
                return false;
            }
            // Victory needs more solved cases than remaining foes. For example, 2 foes and 3 cases
            // is a win, but 2 and 2 is not.
            return FoesRemaining < CasesSolved.Count;
        }

        public void MoveCard(TargetRow fromRow, int fromSlot, TargetRow toRow, int toSlot)
        {
            if (fromRow == toRow &&
                fromSlot == toSlot)
            {
                // that isn't a move
                return;
            }

            List<TargetState> sourceRow = GetRow(fromRow);
            List<TargetState> targetRow = GetRow(toRow);

            var state = sourceRow[fromSlot];
            sourceRow.RemoveAt(fromSlot);
            // The card is removed before it is inserted, so within one row toSlot refers to the
            // shortened list. For example, moving slot 0 to slot 2 in [A,B,C] gives [B,C,A].
            targetRow.Insert(toSlot, state);
        }

        public void SwapCards(TargetRow row0, int slot0, TargetRow row1, int slot1)
        {
            if (row0 == row1 && slot0 == slot1)
            {
                return;
            }

            TargetState state0 = GetTargetState(row0, slot0);
            TargetState state1 = GetTargetState(row1, slot1);

            // Both slots must exist. GetTargetState returns null for a bad slot, but the indexer
            // assignment throws.
            GetRow(row0)[slot0] = state1;
            GetRow(row1)[slot1] = state0;
        }

        public int NumberOfCardsOfType(TargetType type, bool includeInactive = false)
        {
            int count = 0;

            // Only the first MaxTargetSlots slots of each row are counted. Inactive cards are
            // skipped unless includeInactive is set.
            for (int slot = 0; slot < MaxTargetSlots; ++slot)
            {
                var upperState = GetTargetState(TargetRow.Upper, slot);
                if (upperState != null
                    && (includeInactive || !upperState.Inactive)
                    )
                {
                    TargetType cardType = BookDeck.Cards[upperState.CardId].Type;
                    // The combined types AdvantageOrObstacle and CaseOrFoe match either of their
                    // two card types.
                    if (cardType == type ||
                        (type == TargetType.AdvantageOrObstacle && (cardType == TargetType.Obstacle || cardType == TargetType.Advantage)) ||
                        (type == TargetType.CaseOrFoe && (cardType == TargetType.Case || cardType == TargetType.Foe)))
                    {
                        ++count;
                    }
                }

                var lowerState = GetTargetState(TargetRow.Lower, slot);
                if (lowerState != null
                    && (includeInactive || !lowerState.Inactive))
                {
                    TargetType cardType = BookDeck.Cards[lowerState.CardId].Type;
                    if (cardType == type ||
                        (type == TargetType.AdvantageOrObstacle && (cardType == TargetType.Obstacle || cardType == TargetType.Advantage)) ||
                        (type == TargetType.CaseOrFoe && (cardType == TargetType.Case || cardType == TargetType.Foe)))
                    {
                        ++count;
                    }
                }
            }

            return count;
        }

        public int GetRowLength(TargetRow row)
        {
            return GetRow(row).Count;
        }

        List<TargetState> GetRow(TargetRow row)
        {
            // Every value other than Upper maps to the second row.
            return row == TargetRow.Upper ? TargetRow0 : TargetRow1;
        }

        List<TargetState> GetRow(int row)
        {
            return GetRow((TargetRow)row);
        }

        #region HarryFirstEdition

        public List<int> GetCharacterVariants(CharacterId characterId)
        {
            // Throws if no character has this id, because GetCharacterForId returns null.
            return GetCharacterForId(characterId).SelectedVariants;
        }

        #endregion
    }
}
