/*
 * Uses the two removal hooks in sequence. BeforeRemove records the row opposite the one this
 * target occupied. OnRemove then enables that row and enqueues a FlipTargetCard view with true for
 * every occupied slot in it.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using ViewState = MIMELIO.Flow.ViewState;

namespace MIMELIO.Card
{
    public class WintersWrath : TargetSpecial
    {
        /// <summary>
        /// This is set by BeforeRemove, and OnRemove relies on that having run first.
        /// </summary>
        TargetRow _rowToFlip;

        public WintersWrath()
        {
        }

        public override void BeforeRemove(TargetState targetState, TargetRow row, int slot)
        {
            _rowToFlip = row == TargetRow.Lower ? TargetRow.Upper : TargetRow.Lower;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;

            gameState.EnableRow(_rowToFlip);
            for (int i = 0; i < GameState.MaxTargetSlots; i++)
            {
                TargetState ts = gameState.GetTargetState(_rowToFlip, i);
                if (ts != null)
                {
                    ViewSequencer.Instance.EnqueueState(new ViewState.FlipTargetCard(ts.CardId, true));
                }
            }
        }
    }
}
