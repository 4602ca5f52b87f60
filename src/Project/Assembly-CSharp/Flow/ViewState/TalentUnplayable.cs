using UnityEngine;
using UnityEngine.UI;

using MIMELIO;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;
using MIMELIO.TutorialScreen;

namespace MIMELIO.Flow.ViewState {
public class TalentUnplayable : ViewStateNode {

    private readonly CharacterId _characterId;

    public TalentUnplayable(CharacterId characterId) {
        _characterId = characterId;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        if (_characterId == CharacterId.MichaelCarpenter || _characterId == CharacterId.MollyCarpenter) {
            // these may have a talent that is not playable (because there are no stress left or what not); don't disallow
            // the talent visually because they are allowed via the network (just not locally)
            End();
        } else {
            TargetState harryCard;
            // If a target card with the NoTalentHarry special exists, its detail card is staged
            // instead of showing a warning.
            if (_characterId == CharacterId.HarryDresden && Session.Instance.GameState.FindTargetWithSpecial<NoTalentHarry>(out harryCard)) {
                Debug.LogFormat("Showing detail card for {0}", harryCard.CardId);
                // The detail card is staged before this node ends.
                ViewSequencer.Instance.StageState(new ShowDetailCard(harryCard, true));
                End();
            } else {
                SoundLibrary.Instance.PlayFxSound(FxSound.Invalid);
                OverlayManager.Instance.SplashKeyMessage("Play-No-Target-For-Talent", End);
            }
       }
    }
    #endregion
}
}
