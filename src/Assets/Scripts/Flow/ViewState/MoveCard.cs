/*
 * Animates a target card moving to another row and slot, or swapping with the card there, and ends
 * when the board's animation finishes. The base duration of 0.75 seconds is multiplied by the
 * app's animation scale, so a scale of 2 gives 1.5 seconds.
 */
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    /// <summary>
    /// Moves a planned move card into its new slot and ends.
    /// </summary>
    public class MoveCard : ViewStateNode
    {
        private readonly TargetRow _fromRow;
        private readonly int _fromSlot;
        private readonly TargetRow _toRow;
        private readonly int _toSlot;
        /// <summary>
        /// Chooses between SwapCards and MoveCard on the board; the row and slot values mean the
        /// same in both cases.
        /// </summary>
        private readonly bool _swap;

        private float Duration = 0.75f;

        public MoveCard(TargetRow fromRow, int fromSlot, TargetRow toRow, int toSlot, bool swap = false)
        {
            _fromRow = fromRow;
            _fromSlot = fromSlot;
            _toRow = toRow;
            _toSlot = toSlot;
            _swap = swap;
        }

        public override void Start()
        {
            if (_swap)
            {
                Swap();
            }
            else
            {
                Move();
            }
        }

        public void Move()
        {
            UI.Table.Instance.TargetBoard.MoveCard(_fromRow, _fromSlot, _toRow, _toSlot, Duration * Core.AppManager.Instance.AnimationScale, End);
        }

        public void Swap()
        {
            UI.Table.Instance.TargetBoard.SwapCards(_fromRow, _fromSlot, _toRow, _toSlot, Duration * Core.AppManager.Instance.AnimationScale, End);
        }
    }
}
