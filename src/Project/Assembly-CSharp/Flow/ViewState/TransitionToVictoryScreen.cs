/*
 * Fades to the victory screen. Start does not call End.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class TransitionToVictoryScreen : ViewStateNode {
    public TransitionToVictoryScreen() {
    }

    public override void Start() {
        ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Victory);
    }
}
}
