/*
 * Hands the upper and lower slot lists to the table to show the raw determination, and ends when
 * the table's callback fires.
 */
using System.Collections.Generic;
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowRawDetermination : ViewStateNode {

    #region private state
    private readonly List<int> _upperSlots;
    private readonly List<int> _lowerSlots;
    #endregion

    public ShowRawDetermination(List<int> upperSlots, List<int> lowerSlots) {
        // The lists are stored by reference, not copied, so the caller must not change them before
        // Start runs.
        _upperSlots = upperSlots;
        _lowerSlots = lowerSlots;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        Table table = Table.Instance;

        table.ShowRawDetermination(_upperSlots, _lowerSlots, End);
    }

    #endregion
}
}
