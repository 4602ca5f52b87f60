using UnityEngine;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Messaging;
using MIMELIO.Net;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;

namespace MIMELIO.Flow.ViewState {
/// <summary>
/// Shows a character's talent card overlay, front or back side, and ends when the overlay calls
/// back.
/// </summary>
public class ShowTalentCard : ViewStateNode {

    private readonly CharacterId _characterId;
    private readonly bool _showFront;

    public ShowTalentCard(CharacterId characterId, bool showFront) {
        _characterId = characterId;
        _showFront = showFront;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        OverlayManager.Instance.ShowTalentCardOverlay(_characterId, _showFront, End);
    }
    #endregion
}
}
