/*
 * Checks the card at index 5 of each target row. If that card is neutral or an obstacle, it is
 * swapped with the highest case or foe card found lower in the same row, and the swap goes into
 * the row's last slot. If either row swapped, one view state is queued that reports the slot taken
 * from each row, with -1 for a row left alone.
 */
using System;
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class EnforceRangeSixRule : PlayStateNode {
        public EnforceRangeSixRule() {

        }
        
        public override void Start() {
            var session = Session.Instance;
            GameState gameState = session.GameState;

            var upperRange6 = gameState.GetTargetState(TargetRow.Upper, 5);
            var lowerRange6 = gameState.GetTargetState(TargetRow.Lower, 5);

            var deck = gameState.BookDeck;
            var upperCard = deck.Cards[upperRange6.CardId];
            var lowerCard = deck.Cards[lowerRange6.CardId];

            // Each is -1 when its row needed no swap or had no case or foe to swap in.
            int upperSwapSlot;
            int lowerSwapSlot;
            bool hasChanged = true;

            hasChanged |= SwapIfNecessary(TargetRow.Upper, upperRange6, deck, upperCard, out upperSwapSlot);
            hasChanged |= SwapIfNecessary(TargetRow.Lower, lowerRange6, deck, lowerCard, out lowerSwapSlot);

            // Example: an upper-row swap with slot 3 and no lower-row change queue
            // SwapRangeSixCards(3, -1).
            if (upperSwapSlot >= 0 || lowerSwapSlot >= 0) {
                ViewSequencer.Instance.EnqueueState(new SwapRangeSixCards(upperSwapSlot, lowerSwapSlot));
            }
            End();
        }

        private static bool SwapIfNecessary(TargetRow row, TargetState target, BookDeck deck, TargetCard card, out int swapSlot) {
            var session = Session.Instance;
            GameState gameState = session.GameState;
            var hasChanged = true;
            swapSlot = -1;
            if (card.Type == TargetType.Neutral || card.Type == TargetType.Obstacle) {
                // swap it!
                TargetState tState = null;
                // The search starts just below the last slot and moves down, so the highest
                // eligible slot wins. Example: with case cards at slots 1 and 3, slot 3 is
                // swapped.
                for (int i = GameState.MaxTargetSlots - 2; i >= 0; i--) {
                    tState = gameState.GetTargetState(row, i);
                    var tType = deck.Cards[tState.CardId].Type;
                    if (tType == TargetType.Case || tType == TargetType.Foe) {
                        swapSlot = i;
                        break;
                    }
                }

                // If the row has no case or foe card, nothing moves and swapSlot stays -1.
                if (swapSlot >= 0) {
                    gameState.SwapCards(row, swapSlot, row, GameState.MaxTargetSlots - 1);
                } else {
                    hasChanged = false;
                }
            }
            return hasChanged;
        }
    }
}
