using System.Collections.Generic;

namespace MIMELIO.Card {
    /// <summary>
    /// Base for target card effects; every hook defaults to doing nothing, so subclasses override
    /// only what they need.
    /// </summary>
    public class TargetSpecial {
        public TargetSpecial() {
        }

        public virtual void BeforeRemove(Data.TargetState targetState, TargetRow row, int slot) {}

        public virtual void OnRemove() { }

        public virtual void OnAttack(int damage) { }

        public virtual void ActedUponBy(Data.ActionCard actionCard) { }
    }

    /// <summary>
    /// Anything that extends this card will have a numeric or non-numeric value on the Target Card
    /// </summary>
    public class TargetSpecialWithDieRoll : TargetSpecial {
        /// <summary>
        /// Holds 0 until BeforeRemove sets it.
        /// </summary>
        public int CardId;
        public int BaseAmount;
        public int Dice;
        public DiceRollType RollType = DiceRollType.None;

        public TargetSpecialWithDieRoll() {
        }

        public override void BeforeRemove(Data.TargetState targetState, TargetRow row, int slot) {
            // We stash some of the information here so that in OnRemove, we can remove the card from the dice roller
            this.CardId = targetState.CardId;
        }

        /// <summary>
        /// Called with the individual dice values and their total.
        /// </summary>
        public virtual void Finish(List<int> diceRoll, int diceRollTotal) { }
    }
}
