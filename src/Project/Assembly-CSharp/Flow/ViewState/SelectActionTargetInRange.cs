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
/// <summary>
/// Lets the player pick a target card, accepting only cards whose slot index is below the given
/// range.
/// </summary>
public class SelectActionTargetInRange : ViewStateNode {

    private readonly int _maxRange;

    public SelectActionTargetInRange(int maxRange) {
        _maxRange = maxRange;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        this.RegisterHandlers(this);

        Table table = Table.Instance;

        // have the table identify the intended targets, which are okay; all others are not
        table.PromptForATargetWithKey("Play-Pick-Row-Swap", IsTargetInRange, Table.CloseButtonType.Cancel);

        // instruct the target board to enable input and focus
        table.TargetBoard.CanPick = true;
        table.TargetBoard.CanZoom = true;
    }

        /// <summary>
        /// The row is ignored; only the slot decides. With _maxRange 3, slots 0, 1 and 2 are OK and
        /// slot 3 and up are NotOK.
        /// </summary>
        private TargetValidity IsTargetInRange(TargetState targetState) {
            TargetRow dummy; int slot;
            Session.Instance.GameState.FindTargetCard(targetState.CardId, out dummy, out slot);
            return (slot < _maxRange) ? TargetValidity.OK : TargetValidity.NotOK;
        }

    protected override void Cleanup() {
        // undo prompt for targets
        Table table = Table.Instance;
        // Undoes both steps taken in Start, so the prompt and board input do not outlive this
        // node.
        table.EndPromptForATarget();

        // disable input on target board
        table.TargetBoard.CanPick = false;
        table.TargetBoard.CanZoom = false;
    }

    #endregion

    #region view messaging

    public void HandleMessage(SelectTargetCard message) {
        // received target back from local decision
        Session.Instance.Bridge.BroadcastMessage(new TargetSelected(message.CardId));
        End();
    }

    public void HandleMessage(CancelBack message) {
        // target selection cancelled by local decision
        Session.Instance.Bridge.BroadcastMessage(new TargetSelected(-1));
        End();
    }
    #endregion
}
}
