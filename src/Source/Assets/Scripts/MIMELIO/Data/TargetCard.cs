using MIMELIO.Card;
using System;
using System.Collections.Generic;

namespace MIMELIO.Data
{
    /// <summary>
    /// Code instantiation of a TargetCard, immutable
    /// </summary>
    public class TargetCard
    {
        public readonly int Id;
        public readonly TargetType Type;
        public int Value;
        /// <summary>
        /// Ids of cards that protect this one; the two constructors leave it null.
        /// </summary>
        public HashSet<int> ProtectedBy;  // A card id
        public string Affects; // A card type (string)
        public string AffectedBy; // A card type (string)
        public TargetSpecial Special;

        public bool MarkSpecial;

        /// <summary>
        /// The base game cards don't have product, but all expansion cards need it
        /// </summary>
        public Product.Id[] Products = { Product.Id.MIMELIO };

        public TargetCard(int id, TargetType type, TargetSpecial special)
        {
            this.Id = id;
            this.Type = type;
            this.Special = special;
        }

        public TargetCard(int id, TargetType type, int value, TargetSpecial special, bool markSpecial)
        {
            this.Id = id;
            this.Type = type;
            this.Value = value;
            this.Special = special;
            this.MarkSpecial = markSpecial;
        }

        /// <summary>
        /// Does the action card apply to this target card
        /// </summary>
        /// <returns>
        /// True if the action applies to the target card
        /// </returns>
        public bool ActionTypeMatches(ActionCard action)
        {
            // Composite target types such as Any or CaseOrFoe fall to the default case, so a card
            // of those types matches no action.
            switch (Type)
            {
                case TargetType.Obstacle:
                    return action.Type == ActionType.Overcome;
                case TargetType.Foe:
                    return action.Type == ActionType.Attack;
                case TargetType.Case:
                    return action.Type == ActionType.Investigate;
                case TargetType.Advantage:
                    return action.Type == ActionType.TakeAdvantage;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Helper function to expose the ability to match a target card with some target requirements
        /// that aren't defined on the action, but are rather dynamically built during play.
        /// </summary>
        /// <param name="type">The target type to match against</param>
        /// <returns>True if a match is found</returns>
        public bool MatchesTargetType(TargetType type)
        {
            // Here the parameter is the requirement and this.Type is the card's type. A card whose
            // type is Any matches only an Any requirement.
            switch (type)
            {
                case TargetType.Advantage:
                    return this.Type == TargetType.Advantage;
                case TargetType.AdvantageOrObstacle:
                    return this.Type == TargetType.Advantage || this.Type == TargetType.Obstacle;
                case TargetType.Any:
                    return true;
                case TargetType.Case:
                    return this.Type == TargetType.Case;
                case TargetType.CaseOrFoe:
                    return this.Type == TargetType.Case || this.Type == TargetType.Foe;
                case TargetType.Foe:
                    return this.Type == TargetType.Foe;
                case TargetType.Obstacle:
                    return this.Type == TargetType.Obstacle;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Does the Character-specific part of the rules enforcement.
        /// </summary>
        /// <returns>
        /// True if the action can be performed by the specified character
        /// </returns>
        public bool CanBeActedOnBy(CharacterId characterId, ActionCard action, int currentDamage, bool damageLocked)
        {

            // Checked first, so a wrong action type is rejected before any damage is computed.
            if (!this.ActionTypeMatches(action))
            {
                return false;
            }

            var session = Session.Instance;
            var gameState = session.GameState;
            var damage = action.Damage;
            if (action.RequiresDiceRolls)
            {
                // Once the damage is locked, the already-rolled sum is used instead of the card's
                // dice value, so the check agrees with the roll that was made.
                if (damageLocked)
                {
                    damage += gameState.LockedActionCardDamageRollSum;
                }
                else
                {
                    damage += action.DamageDice;
                }
            }

            TargetState state;
            // Game-wide modifiers are applied before the Harry bonus and before the NoVictory and
            // threshold checks, and all of those use this adjusted value.
            damage = gameState.ModifyAnyDamage(action.Type, damage, out state);

            if (gameState.IsCharacterActive(CharacterId.HarryDresden))
            {
                if (this.Special is ModifyHarryActionValue)
                {
                    // A positive adjustment adds to the action card damage.
                    damage += Math.Max(0, (this.Special as ModifyHarryActionValue).ValueAdjustment);
                }
            }

            // Rule: If the action cannot achieve a victory and would reduce the target to 0 hp,
            // do not allow the action on the target
            if (action.Special is NoVictory && (this.Value - currentDamage - damage) <= 0)
            {
                // Example: Value 5 with currentDamage 2 and damage 3 leaves 0, so the action is
                // refused.
                return false;
            }

            if (gameState.IsCharacterActive(CharacterId.HarryDresden))
            {
                // Card is immune to Harry
                if (this.Special is ImmuneToHarry)
                {
                    return false;
                }
            }

            // The threshold applies only when its Action equals this action's type.
            if ((this.Special is MinThreshold)
                && action.Type == (this.Special as MinThreshold).Action
                // Exception: actions that divide hits among targets bypass the threshold.
                && !(action.Special is DivideHitsAmongTargets)
                && damage < (this.Special as MinThreshold).MinimumValue)
            {
                // Example: MinimumValue 4 with damage 3 is refused, unless the action divides its
                // hits among targets.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not do any Character-specific stuff
        /// </summary>
        /// <returns>
        /// True if the effect can apply on the specified target
        /// </returns>
        public bool CanBeDamagedByEffect(CharacterId characterId, int currentDamage, int damageToApply)
        {
            // If Harry is active, do not allow damage of Effects when the target is ImmuneToHarry
            if (this.Special != null && this.Special is ImmuneToHarry && Session.Instance.GameState.IsCharacterActive(CharacterId.HarryDresden))
            {
                return false;
            }

            // Rule: If the target has a min threshold to be hit
            if ((this.Special is MinThreshold)
                && damageToApply < (this.Special as MinThreshold).MinimumValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not do any Character-specific stuff
        /// </summary>
        /// <returns>
        /// True if the target card can be taken by the specified character
        /// </returns>
        public bool CanBeTakenBy(CharacterId characterId)
        {
            return true;
        }

        /// <summary>
        /// Healing is allowed only on a damaged target that is not yet defeated. Example with Value
        /// 4: damage 0 or 4 is refused, and damage 1 to 3 is allowed.
        /// </summary>
        public bool CanBeHealedByEffect(int currentDamage)
        {
            if (currentDamage >= this.Value)
            {
                return false;
            }
            if (currentDamage == 0)
            {
                return false;
            }
            return true;
        }
    }
}
