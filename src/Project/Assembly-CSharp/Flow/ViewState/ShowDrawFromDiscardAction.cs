/*
 * Shows the overlay for a card drawn from a discard pile, naming the actor and, where they differ,
 * the deck drawn from. The node ends when the overlay's callback fires. In the tutorial it ends at
 * once and shows nothing.
 */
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
public class ShowDrawFromDiscardAction : ViewStateNode {

    #region private state
    private readonly CharacterId _actorId;
    private readonly CharacterId _otherId;
    private readonly CharacterId _deckId;
    private readonly int _cardId;
    #endregion

    public ShowDrawFromDiscardAction(CharacterId actorId, CharacterId deckId, int cardId) {
        _actorId = actorId;
        // With this constructor the actor also fills the second character slot of the overlay.
        _otherId = actorId;
        _deckId = deckId;
        _cardId = cardId;
    }

    public ShowDrawFromDiscardAction(CharacterId actorId, CharacterId drawDeckId, CharacterId deckId, int cardId) {
        _actorId = actorId;
        _otherId = drawDeckId;
        _deckId = deckId;
        _cardId = cardId;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        // The tutorial skips this notice entirely, ending the node before any overlay opens.
        if (Session.Instance.GameState.IsTutorial) {
            End();
            return;
        }
        // extra player didn't trigger "your turn" alert; players who walk up mid-game might get misled
        bool modal = Session.Instance.CurrentLocalPlayerIdx < 0 ||
            !(Session.Instance.GameState.IsTutorial || AppManager.Instance.Options.ConfirmActionNotifications);
        OverlayManager.Instance.ShowDrawFromDiscardOverlay(_actorId, _otherId, _deckId, _cardId, End, modal);
	}

	#endregion
}
}
