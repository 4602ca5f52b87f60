/*
 * Opens the pick-talent overlay for the active player and broadcasts a SelectTalent message with
 * the chosen character. Start itself does not call End.
 */
using UnityEngine;
using UnityEngine.UI;

using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Messaging;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;

namespace MIMELIO.Flow.ViewState {
public class SelectTalentToPlay : ViewStateNode {

    public SelectTalentToPlay() {
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        OverlayManager.Instance.ShowPickTalentOverlay(Session.Instance.GameState.ActivePlayerIdx, OnTalentSelected);
    }

    private void OnTalentSelected(CharacterId characterId) {

        Session.Instance.Bridge.BroadcastMessage(new SelectTalent() {
            CharacterId = characterId,
        });
    }

    #endregion
}
}
