/*
 * Ends play in a loss. It queues a two-second pause and then the defeat screen transition, and
 * ends without waiting for either.
 */
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState {
    public class EndGameDefeat : PlayStateNode {
        public EndGameDefeat() { }
        public override void Start() {
            ViewSequencer.Instance.EnqueueState(new Delay(2.0f));
            ViewSequencer.Instance.EnqueueState(new TransitionToDefeatScreen()); // this will do the reset game
            End();
        }
    }
}
