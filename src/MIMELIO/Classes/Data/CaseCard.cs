/*
 * Target card whose type is fixed to Case, with a value and an optional special.
 */
namespace MIMELIO.Data {
    public class CaseCard : TargetCard {
        public CaseCard(int id, int value, Card.TargetSpecial special = null, bool markSpecial = false) : base(id, TargetType.Case, value, special, markSpecial) {
        }
    }
}
