/*
 * Ends play in a win. It queues a three-second pause and then the victory screen transition, and
 * ends without waiting for either.
 */
using System;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class EndGameVictory : PlayStateNode {
        public EndGameVictory() { }
        public override void Start() {
            ViewSequencer.Instance.EnqueueState(new Delay(3.0f));
            ViewSequencer.Instance.EnqueueState(new TransitionToVictoryScreen()); // this will do the reset game
            End();
        }
    }
}
