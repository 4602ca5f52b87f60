/*
 * Shows the discard dialog for a card from a character deck, with the acting character, a value
 * passed through as fps, and a roll. The node ends when the dialog's callback fires. Modal uses
 * the same rule as the other action notifications.
 */
using System.Collections.Generic;
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowDiscardAction : ViewStateNode {

    #region private state
    private readonly CharacterId _actorId;
    private readonly CharacterId _deckId;
    private readonly int _cardId;
    private readonly List<int> _roll;
    private readonly int _fps;
    #endregion

    public ShowDiscardAction(CharacterId actorId, CharacterId deckId, int cardId, int fps, List<int> roll) {
        _actorId = actorId;
        _deckId = deckId;
        _cardId = cardId;
        _fps = fps;
        // Copies the roll, so later changes by the caller do not reach the dialog.
        _roll = new List<int>(roll);
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        // True with no local player, or when neither tutorial mode nor ConfirmActionNotifications
        // is on.
        bool modal = Session.Instance.CurrentLocalPlayerIdx < 0 ||
            !(Session.Instance.GameState.IsTutorial || AppManager.Instance.Options.ConfirmActionNotifications);
        OverlayManager.Instance.ShowDiscardDialog(_actorId, _deckId, _cardId, _fps, _roll, modal, End);
	}

	#endregion
}
}
