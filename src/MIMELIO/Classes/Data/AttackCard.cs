/*
 * Action card fixed to the Attack type; it also sets Damage and DamageDice, which the base
 * constructor leaves untouched.
 */
namespace MIMELIO.Data {
    public class AttackCard : ActionCard {
        public AttackCard(int id, int fps, int fpDice, int damage, int damageDice, int range, int rangeDice = 0, Card.ActionSpecial special = null, SpecialSlot type = SpecialSlot.None) : base(id, ActionType.Attack, fps, fpDice, range, rangeDice, special, type) {
            this.Damage = damage;
            this.DamageDice = damageDice;
        }
    }
}
