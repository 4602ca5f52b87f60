/*
 * Lets the local player choose a target card on the target board for an action card from their
 * hand, or cancel back to picking an action. Start turns on zoom and picking, looks the card up in
 * its character deck's static data, decides once whether fate allows playing it, and offers the
 * MollyCarpenter talent when the card needs dice rolls and that talent is ready. A picked target
 * is refused with a warning if fate is short and ignored if its action type does not match;
 * otherwise a PlayHandCard message is broadcast. Cleanup turns the input back off.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using MIMELIO;
using MIMELIO.Card;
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
// called when player has selected an action special entity and needs to get the target for the action now (user just processed CAct)
public class SelectActionTargetRow : ViewStateNode {

    /// <summary>
    /// Player whose SelectAction state is queued again when the play is cancelled.
    /// </summary>
    private readonly int _playerIdx;
    private readonly CharacterId _deckId;
    private readonly int _cardId;
    private readonly bool _ignoreFate;
    /// <summary>
    /// Set in Start from StaticData and used again when checking each picked target's action type.
    /// </summary>
    private ActionCard _card;
    /// <summary>
    /// Computed once in Start, so a fate change while this node is active does not change the
    /// outcome of later picks.
    /// </summary>
    private bool _hasFate;

    public SelectActionTargetRow(int playerIdx, CharacterId deckId, int cardId, bool ignoreFate = false) {
        _playerIdx = playerIdx;
        _deckId = deckId;
        _cardId = cardId;
        _ignoreFate = ignoreFate;
    }

    #region ViewSequencer.Node implementation

    protected override void Cleanup() {
        Table table = Table.Instance;

        // disable input on target board and play hand
        table.TargetBoard.CanZoom = false;
        table.TargetBoard.CanPick = false;
        table.HandView.CanZoom = false;
    }

    public override void Start() {

        this.RegisterHandlers(this);

        Table table = Table.Instance;
        table.TargetBoard.CanZoom = true;
        table.HandView.CanZoom = true;

        GameState state = Session.Instance.GameState;
        _card = StaticData.CharacterDecks[(int) _deckId].Cards[_cardId];

        // Only min is used below: the card counts as affordable unless even its lowest cost is
        // above the available fate. For example, min 2 with 1 fate available makes _hasFate false,
        // unless _ignoreFate is set.
        int min, max;
        Session.Instance.GameState.ComputeActionCostRange(_card, out min, out max);

        table.TargetBoard.CanPick = true;

        // determine if the player has enough fate to play this card (if it costs fate)
        _hasFate = _ignoreFate || ((min > Session.Instance.GameState.AvailableFate) == false);
        table.HighlightActionModifiers(_card);

        // The talent button is offered only for cards that need dice rolls, and only while that
        // character is active and its talent is ready.
        if (_card.RequiresDiceRolls) {

            if (state.IsCharacterActive(CharacterId.MollyCarpenter) &&
                        state.GetCharacterForId(CharacterId.MollyCarpenter).TalentReady) {
                table.EnableFireTalent(CharacterId.MollyCarpenter, OnMollyTalentRequest);
            }
        }
    }

        /// <summary>
        /// Using the talent replaces the target pick: the button is disabled, the request is
        /// broadcast, and this node ends without any card being played.
        /// </summary>
        private void OnMollyTalentRequest() {
            Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
            Session.Instance.Bridge.BroadcastMessage(new MollyTalentRequested());
            End();
        }

    public void HandleMessage(SelectTargetCard message) {
        Session session = Session.Instance;
        GameState state = session.GameState;

        if (!_hasFate) {
            Table.Instance.WarnInsufficientFate();
            return;
        }

        TargetCard targetCard = StaticData.BookDecks[(int) state.BookId].Cards[message.CardId];
        // A target whose action type does not match the card is ignored silently, and the node
        // keeps waiting for another pick.
        if (!targetCard.ActionTypeMatches(_card)) {
            return;
        }

        if (state.IsCharacterActive(CharacterId.MollyCarpenter)) {
            Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
        }

        // The node does not End here, so it stays active after the play is broadcast.
        session.Bridge.BroadcastMessage(new PlayHandCard(_deckId, _cardId, message.CardId));
    }

    public void HandleMessage(CancelHandCard message) {
        GameState state = Session.Instance.GameState;
        // A locked action card cannot be taken back, so the cancel is ignored and the node keeps
        // waiting.
        if (state.ActionCardLocked) {
            return;
        }
        if (state.IsCharacterActive(CharacterId.MollyCarpenter)) {
            Table.Instance.DisableFireTalent(CharacterId.MollyCarpenter);
        }
        // UnfocusHandCard is queued before SelectAction, so the hand card is put back before the
        // action choice is offered again.
        ViewSequencer.Instance.EnqueueState(new UnfocusHandCard());
        ViewSequencer.Instance.EnqueueState(new SelectAction(_playerIdx));
        End();
    }
    #endregion
}
}
