/*
 * On removal, stages a MultiplyTypeDamageAfterVictory state with the target type and multiplier
 * fixed at construction, passing false as its last flag.
 */
namespace MIMELIO.Card
{
    public class MultiplyTargetDamage : TargetSpecial
    {
        private readonly TargetType _targetType;
        private readonly int _multiplier;

        public MultiplyTargetDamage(TargetType cardType, int multiplier)
        {
            _targetType = cardType;
            _multiplier = multiplier;
        }
        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.MultiplyTypeDamageAfterVictory(_targetType, _multiplier, false));
        }
    }
}
