/*
 * When this target is removed, enqueues a BeerAtMacs play state on the play sequencer.
 */
namespace MIMELIO.Card {
    public class BeerAtMacs : TargetSpecial {
        public BeerAtMacs() {
        }

        public override void OnRemove() {
            Flow.PlaySequencer.Instance.EnqueueState(new Flow.PlayState.BeerAtMacs());
        }
    }
}
