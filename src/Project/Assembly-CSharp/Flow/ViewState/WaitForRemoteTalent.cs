/*
 * Shows on the table that a character's talent is being waited on. The text uses the localized
 * character name, the talent title put through the app's card-name template, and a Singular or
 * Plural format by deck count. The message is shown under the character that owns the deck. Start
 * does not call End, and Cleanup removes the wait display.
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

public class WaitForRemoteTalent : ViewStateNode {

    private CharacterId _characterId;

    public WaitForRemoteTalent(CharacterId characterId) {
        _characterId =characterId;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        CharacterDeck deck = StaticData.CharacterDecks[(int) _characterId];
        string charKey = deck.StringKey;
        int count = deck.Number;

        string name = LocalizationManager.GetString(StringDomain.CharDeck, charKey + "-Name");
        string talentName = string.Format(AppManager.Instance.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, charKey + "-Talent-Title"));
        // A count of exactly 1 selects Singular; every other count selects Plural.
        string fmtKey = "Special-Talent-Wait-" + ((count == 1) ? "Singular" : "Plural");
        string fmt = LocalizationManager.GetString(StringDomain.UI, fmtKey);

        int playerIdx, charIdx;
        // The message is attached to the deck's owning character, which FindOwnerOfDeck resolves
        // to a player and character index.
        Session.Instance.GameState.FindOwnerOfDeck(_characterId, out playerIdx, out charIdx);
        CharacterId owner = Session.Instance.GameState.GetCharacterId(playerIdx, charIdx);

        Table.Instance.WaitForTalent(owner, string.Format(fmt, name, talentName));
    }

    protected override void Cleanup() {
        Table.Instance.EndWaitForTalent();
    }

    #endregion
}
}
