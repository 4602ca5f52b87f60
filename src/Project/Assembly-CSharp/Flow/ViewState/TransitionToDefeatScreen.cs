/*
 * Fades to the defeat screen. Start does not call End.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class TransitionToDefeatScreen : ViewStateNode {

    public TransitionToDefeatScreen() {
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Defeat);
    }

    #endregion
}
}
