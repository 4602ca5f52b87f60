/*
 * Lets the active player swap a target card with the card in the same slot of the other row. Start
 * measures how many slots from slot 0 are filled and active in each row, and the smaller count
 * bounds the columns a local player may choose. TargetSelected performs the swap, and the node
 * ends after any selection, including none.
 */
using System;
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlaySwapCardsInColumn : PlayStateNode
    {
        public PlaySwapCardsInColumn()
        {

        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var game = Session.Instance.GameState;

            var upperLen = 0;
            // Counting stops at the first null or inactive slot, so later active slots are
            // ignored; for example, upper slots 0 to 3 active with slot 4 inactive give 4, lower
            // slots 0 to 1 give 2, and the minimum is 2.
            for (var slotIdx = 0; slotIdx < GameState.MaxTargetSlots; ++slotIdx)
            {
                var targetState = game.GetTargetState(TargetRow.Upper, slotIdx);
                if (targetState == null || targetState.Inactive)
                {
                    break;
                }

                upperLen = slotIdx + 1;
            }

            var lowerLen = 0;
            for (var slotIdx = 0; slotIdx < GameState.MaxTargetSlots; ++slotIdx)
            {
                var targetState = game.GetTargetState(TargetRow.Lower, slotIdx);
                if (targetState == null || targetState.Inactive)
                {
                    break;
                }

                lowerLen = slotIdx + 1;
            }

            var minSlotCount = Mathf.Min(upperLen, lowerLen);

            // If either row has no leading active slot, there is no column to swap and the node
            // ends without a prompt.
            if (minSlotCount == 0)
            {
                End();
                return;
            }

            if (Session.Instance.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new Delay(1.0f));
                ViewSequencer.Instance.EnqueueState(new SelectActionTargetInRange(minSlotCount));
            }
        }

        public override void EndGame()
        {
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                End();
            }
        }

        public void HandleMessage(TargetSelected message)
        {
            // A TargetId of -1 means nothing was chosen; the node just ends.
            if (message.TargetId != -1)
            {
                var game = Session.Instance.GameState;

                TargetRow targetRow;
                int slotIdx;
                // The row and slot come from the card id, and the card is swapped with the same
                // slot in the opposite row.
                game.FindTargetCard(message.TargetId, out targetRow, out slotIdx);

                GameLog.Instance.LogSwapCards(game.ActiveCharacterId, slotIdx);

                PlayerActionHelper.SwapCards(
                    targetRow,
                    slotIdx,
                    targetRow == TargetRow.Lower ? TargetRow.Upper : TargetRow.Lower,
                    slotIdx
                    );
            }
            else
            {

            }

            End();
        }
    }
}
