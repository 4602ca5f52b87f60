/*
 * When removed, enqueues a SpeedPotion play state carrying the index of the Kalshazzak card given
 * at construction.
 */
namespace MIMELIO.Card {
    public class SpeedPotion : TargetSpecial {
        private readonly int _kalshazzakCard;
        public SpeedPotion(int kalshazzakIndex) {
            _kalshazzakCard = kalshazzakIndex;
        }

        public override void OnRemove() {
            Flow.PlaySequencer.Instance.EnqueueState(new Flow.PlayState.SpeedPotion(_kalshazzakCard));
        }
    }
}
