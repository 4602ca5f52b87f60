/*
 * Shows a splash message and ends when it calls back. isKey decides whether the text is passed as
 * a key or as the literal string to display.
 */
using UnityEngine.UI;

using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;

using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {

public class ShowSimpleMessage : ViewStateNode {

    private readonly bool _isKey;
    private readonly string _message;

    public ShowSimpleMessage(bool isKey, string message) {
        _isKey = isKey;
        _message = message;
    }

    public override void Start() {
        if (_isKey) {
            OverlayManager.Instance.SplashKeyMessage(_message, End);
        } else {
            OverlayManager.Instance.SplashStringMessage(_message, End);
        }
    }
}
}
