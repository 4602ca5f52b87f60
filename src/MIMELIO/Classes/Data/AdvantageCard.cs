/*
 * Target card whose type is fixed to Advantage.
 */
namespace MIMELIO.Data {
    public class AdvantageCard : TargetCard {
        public AdvantageCard(int id, Card.TargetSpecial special) : base(id, TargetType.Advantage, special) {
        }
    }
}
