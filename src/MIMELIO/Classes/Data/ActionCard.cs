/*
 * Serializable action card data. It holds fate, damage and range values with their dice counts,
 * plus an optional special. It derives whether dice must be rolled and which roll comes first. It
 * also tests the card against an action-type filter.
 */
using System;

using UnityEngine.Serialization;

namespace MIMELIO.Data {
    [Serializable]
    public class ActionCard {
        /// <summary>
        /// Id and Type are readonly and fixed by the constructor.
        /// </summary>
        public readonly int Id;
        public readonly ActionType Type;
        public int FPs;
        public int FPDice;
        public int Damage;
        public int DamageDice;
        public int Range;
        public int RangeDice;
        public Card.ActionSpecial Special;
        public SpecialSlot SpecialSlot;
        /// <summary>
        /// Defaults to the base product alone unless overwritten.
        /// </summary>
        public Product.Id[] Products = new Product.Id[] { Product.Id.MIMELIO };

        // Variant support, leave at -1 if never used
        public int VariantId = -1;
        public int VariantReplacesCardId = -1;

        public bool ShowDefaultDescription = true;

        /// <summary>
        /// Damage and DamageDice are not set here; subclasses such as AttackCard assign them.
        /// </summary>
        public ActionCard(int id, ActionType type, int fps, int fpDice, int range, int rangeDice, Card.ActionSpecial special, SpecialSlot specialSlot) {
            this.Id = id;
            this.Type = type;
            this.FPs = fps;
            this.FPDice = fpDice;
            this.Range = range;
            this.RangeDice = rangeDice;
            this.Special = special;
            this.SpecialSlot = specialSlot;
        }

        public bool RequiresDiceRolls {
            get {
                // Any nonzero dice count, or a DamageMultipleTargets special, means a roll is
                // needed.
                return this.FPDice != 0 || this.DamageDice != 0 || this.RangeDice != 0 || this.Special is Card.DamageMultipleTargets;
            }
        }

        public DiceRollType DiceRollType {
            get {
                // Checked in priority order Fate, Damage, Range, Targets: a card with FPDice 1 and
                // DamageDice 2 reports Fate.
                if(this.FPDice > 0) {
                    return MIMELIO.DiceRollType.Fate;
                }
                else if(this.DamageDice > 0) {
                    return MIMELIO.DiceRollType.Damage;
                }
                else if(this.RangeDice > 0) {
                    return MIMELIO.DiceRollType.Range;
                }
                else if(this.Special is Card.DamageMultipleTargets) {
                    return MIMELIO.DiceRollType.Targets;
                }
                return MIMELIO.DiceRollType.None;
            }
        }

        /// <summary>
        /// Any matches every card, and an exact type matches itself. AttackOrInvestigate matches
        /// either of Attack or Investigate, and OvercomeOrTakeAdvantage matches either of Overcome
        /// or TakeAdvantage. Everything else is false.
        /// </summary>
        public bool MatchesActionType(ActionType actionType) {
            if(actionType == ActionType.Any) {
                return true;
            }
            else if(actionType == this.Type) {
                return true;
            }
            else if(actionType == ActionType.AttackOrInvestigate) {
                if(this.Type == ActionType.Attack || this.Type == ActionType.Investigate) {
                    return true;
                }
            }
            else if(actionType == ActionType.OvercomeOrTakeAdvantage) {
                if(this.Type == ActionType.Overcome || this.Type == ActionType.TakeAdvantage) {
                    return true;
                }
            }
            return false;
        }
    }
}
