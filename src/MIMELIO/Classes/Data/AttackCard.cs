namespace MIMELIO.Data {
    public class AttackCard : ActionCard {
        public AttackCard(int id, int fps, int fpDice, int damage, int damageDice, int range, int rangeDice, Card.ActionSpecial special = null, SpecialSlot specialSlot = SpecialSlot.None) : base(id, ActionType.Attack, fps, fpDice, range, rangeDice, special, specialSlot) {
            this.Damage = damage;
            this.DamageDice = damageDice;
        }
    }
}
