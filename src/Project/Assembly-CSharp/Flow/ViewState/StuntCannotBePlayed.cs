/*
 * Splashes the "Play-Stunt-Not-Playable" message and ends when the splash calls back.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.View;
using MIMELIO.UI;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class StuntCannotBePlayed : ViewStateNode {
    public StuntCannotBePlayed() {
    }

    #region ViewSequencer.Node implementation
    public override void Start() {
        OverlayManager.Instance.SplashKeyMessage("Play-Stunt-Not-Playable", End);
    }
    #endregion
}
}
