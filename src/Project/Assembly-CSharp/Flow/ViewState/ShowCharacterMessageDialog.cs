/*
 * Shows a message from a character and ends when it is closed. Players at the table get a dialog
 * with a close button, while a session with no local player index gets a splash that calls the
 * same close handler.
 */
using UnityEngine.UI;
using UnityEngine;

using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.UI;
using MIMELIO.Net;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowCharacterMessageDialog : ViewStateNode {

    private readonly CharacterId _characterId;
    private readonly string _message;
    private readonly bool _isKey;

    /// <summary>
    /// isKey is passed through with the message to both overlay calls unchanged.
    /// </summary>
    public ShowCharacterMessageDialog(CharacterId characterId, string message, bool isKey) {
        _characterId = characterId;
        _message = message;
        _isKey = isKey;
    }

    public override void Start() {
        if (Session.Instance.CurrentLocalPlayerIdx >= 0) {
            OverlayManager.Instance.ShowCharacterMessageDialog(_characterId, _message, _isKey, "Dialog-Close", OnClose);
        } else {
            OverlayManager.Instance.SplashCharacterMessageDialog(_characterId, _message, _isKey, OnClose);
        }
    }

    private void OnClose() {
        End();
    }
}
}
