/*
 * A target special that, on removal, stages a ChangeTypeDamageAfterVictory play state carrying the
 * stored target type, adjustment and all flag.
 */
namespace MIMELIO.Card
{
    public class ChangeTypeDamageAfterVictory : TargetSpecial
    {
        private readonly TargetType _targetType;
        private readonly int _adjustment;
        private readonly bool _all;

        /// <summary>
        /// When the all argument is omitted, it is false.
        /// </summary>
        public ChangeTypeDamageAfterVictory(TargetType type, int adjustment, bool all = false)
        {
            _targetType = type;
            _adjustment = adjustment;
            _all = all;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ChangeTypeDamageAfterVictory(_targetType, _adjustment, _all));
        }
    }
}
