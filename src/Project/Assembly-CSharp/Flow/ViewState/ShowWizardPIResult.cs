/*
 * Swaps two cards within one row of the target board over half a second. The node ends when the
 * swap finishes, and Cleanup then clears the focus highlight.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Local;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowWizardPIResult : ViewStateNode {

    #region private state
    private const float SwapDuration = 0.5f;
    TargetRow _row;
    int _slot0;
    int _slot1;
    #endregion

    public ShowWizardPIResult(TargetRow row, int slot0, int slot1) {
        _row = row;
        _slot0 = slot0;
        _slot1 = slot1;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        Table table = Table.Instance;

        table.TargetBoard.SwapCards(_row, _slot0, _row, _slot1, SwapDuration, End);
    }

    protected override void Cleanup() {
        Table table = Table.Instance;
        
        table.FocusLayer.UnfocusElements();
    }

    #endregion
}
}
