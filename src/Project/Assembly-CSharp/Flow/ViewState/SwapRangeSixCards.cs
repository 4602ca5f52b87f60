/*
 * Highlights the slot 5 card in each row that has a swap, waits 2.5 seconds, then swaps those
 * cards with the given destination slots and ends once the swap time has passed. A negative slot
 * index means that row has no swap. Any input during the wait cuts it short and swaps at once.
 */
using System.Collections.Generic;
using UnityEngine;
using MIMELIO;
using MIMELIO.Sound;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Core;
using MIMELIO.Gameplay;
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class SwapRangeSixCards : ViewStateNode {

    private const float HighlightDuration = 2.5f;
    private const float SwapDuration = 0.4f;
    private readonly int _upperDestSlotIndex;
    private readonly int _lowerDestSlotIndex;
    /// <summary>
    /// Holds the LeanTween id of the pending wait; -1 means no wait is pending.
    /// </summary>
    private int _highlightWait = -1;

    public SwapRangeSixCards(int upperSwapSlot, int lowerSwapSlot) {
        _upperDestSlotIndex = upperSwapSlot;
        _lowerDestSlotIndex = lowerSwapSlot;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        Table table = Table.Instance;
        TargetBoard board = table.TargetBoard;

        HighlightCardToSwap(_upperDestSlotIndex, board.UpperCards, table);
        HighlightCardToSwap(_lowerDestSlotIndex, board.LowerCards, table);

        // The bottom text appears only when at least one row swaps. With both indices negative,
        // the node still waits and then ends.
        if (_upperDestSlotIndex >= 0 || _lowerDestSlotIndex >= 0) {
            table.BottomSplashText.ShowByKeyForTime("Play-Range-6-Swap", HighlightDuration);
        }

        _highlightWait = LeanTween.delayedCall(HighlightDuration, SwapCards).id;
        // The listener stays registered until SwapCards removes it.
        AnyInputCatcher.Instance.RegisterListener(CancelHighlight);
    }

    void HighlightCardToSwap(int destSlotIndex, List<TargetCardView> cards, Table table) {
        if (destSlotIndex < 0) {
            return;
        }

        // always swap into slot 5 (the unnecessary card is now in slot 0)
        TargetCardView cardView = cards[5];
        table.FocusLayer.FocusElement(cardView.transform as RectTransform); // just focus it to make it look nice
        cardView.HighlightColor = new Color(0.0f, 137.0f/255f, 207.0f/255f);
        cardView.HighlightEnabled = true;
    }

    void SwapCards() {
        AnyInputCatcher.Instance.UnregisterListener(CancelHighlight);

        Table table = Table.Instance;
        TargetBoard board = table.TargetBoard;

        // For example, an upper index of 2 swaps the highlighted slot 5 card with slot 2 of the
        // upper row.
        if (_upperDestSlotIndex >= 0) {
            board.SwapCards(TargetRow.Upper, _upperDestSlotIndex, TargetRow.Upper, 5, SwapDuration);
        }

        if (_lowerDestSlotIndex >= 0) {
            board.SwapCards(TargetRow.Lower, _lowerDestSlotIndex, TargetRow.Lower, 5, SwapDuration);
        }

        table.FocusLayer.UnfocusElements();
        // Ends after the same duration given to the swaps, not through a completion callback.
        LeanTween.delayedCall(SwapDuration, End);
    }

    void CancelHighlight() {
        if (_highlightWait != -1) {
            // Cancelling with true runs the wait's callback, so SwapCards runs now. Resetting to
            // -1 makes a second input do nothing here.
            LeanTween.cancel(_highlightWait, true);
            _highlightWait = -1;
        }

        Table.Instance.BottomSplashText.CancelWait();
    }

    #endregion
}
}
