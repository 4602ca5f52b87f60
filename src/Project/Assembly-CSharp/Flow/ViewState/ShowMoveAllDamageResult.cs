/*
 * Start ends the node at once and changes nothing on screen or in state.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowMoveAllDamageResult : ViewStateNode {
    public ShowMoveAllDamageResult() {
    }

    public override void Start() {
        End();
    }
}
}
