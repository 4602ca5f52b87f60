/*
 * Shows a splash telling that a character passes and ends when the splash calls back. The
 * localized format is Singular or Plural by deck count, and the name comes from the deck's "-Name"
 * key.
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

    // Issuing PASS action
public class ShowPass : ViewStateNode {

    #region private state
    private readonly CharacterId _characterId;
    #endregion

    public ShowPass(CharacterId characterId) {
        _characterId = characterId;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        CharacterDeck deck = StaticData.CharacterDecks[(int) _characterId];
        string nickname = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
        // A deck whose Number is above 1 selects "Play-Pass-Plural", otherwise
        // "Play-Pass-Singular".
        string fmt = LocalizationManager.GetString(StringDomain.UI, "Play-Pass-" + ((deck.Number > 1) ? "Plural" : "Singular"));        
        OverlayManager.Instance.SplashStringMessage(string.Format(fmt, nickname), End);
    }
    #endregion
}
}
