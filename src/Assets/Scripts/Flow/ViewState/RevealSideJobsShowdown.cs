using MIMELIO.Data;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState {
    public class RevealSideJobsShowdown : ViewStateNode {

        public RevealSideJobsShowdown() { }

        public override void Start() {
            // With no local player the node ends at once. Otherwise End waits for the overlay's
            // callback.
            var session = Session.Instance;

            // Only do the splash when there is a local player
            if (session.CurrentLocalPlayerIdx >= 0)
                OverlayManager.Instance.ShowShowdownOverlay(() => End());
            else
                End();
        }

    }

}
