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

public class ShowDetailCard : ViewStateNode {

    /// <summary>
    /// Only used when _targetCard is null.
    /// </summary>
    private readonly CharacterId _characterId;
    private readonly bool _stunt;
    private readonly bool _front;
    private readonly TargetState _targetCard;

    public ShowDetailCard(CharacterId characterId, bool stunt, bool front) {
        _characterId = characterId;
        _front = front;
        _stunt = stunt;
    }
    
    /// <summary>
    /// Leaves _stunt false and _characterId at its default value, but Start checks _targetCard
    /// first, so those fields are not read.
    /// </summary>
    public ShowDetailCard(TargetState targetCard, bool front = true) {
        _targetCard = targetCard;
        _front = front;
    }

    /// <summary>
    /// A target card takes precedence over a character. With neither a card nor a defined
    /// character, Start opens no overlay and does not call End.
    /// </summary>
    public override void Start() {
        if (_targetCard != null) {
            OverlayManager.Instance.ShowBookCardOverlay(_targetCard.CardId, _front, End);
        } else if (_characterId != CharacterId.Undefined) {
            if (_stunt) {
                OverlayManager.Instance.ShowStuntCardOverlay(_characterId, _front, End);
            } else {
                OverlayManager.Instance.ShowTalentCardOverlay(_characterId, _front, End);
            }
        }
    }
}
}
