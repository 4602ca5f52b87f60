/*
 * Target card whose type is fixed to Foe, with a value and an optional special.
 */
namespace MIMELIO.Data {
    public class FoeCard : TargetCard {
        public FoeCard(int id, int value, Card.TargetSpecial special = null, bool markSpecial = false) : base(id, TargetType.Foe, value, special, markSpecial) {
        }
    }
}
