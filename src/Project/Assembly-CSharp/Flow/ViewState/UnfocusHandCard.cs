/*
 * Tells the table to unfocus the hand card, then ends at once.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class UnfocusHandCard : ViewStateNode {

    public UnfocusHandCard() {
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        Table table = Table.Instance;
        table.UnfocusHandCard();

        End();
    }

    #endregion
}
}
