/*
 * A view state that opens the target board and hand view to zooming and picking while it waits.
 * Card selections made meanwhile are answered with a turn warning.
 */
using MIMELIO.Local;
using MIMELIO.Net;
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Flow.ViewState
{
    public class WaitForSelectAction : ViewStateNode
    {
        public WaitForSelectAction(int playerIdx)
            : base()
        {

        }

        /// <summary>
        /// Registers this instance's handlers first, then turns on zoom, pick and hover; Cleanup
        /// sets the same five flags back to false.
        /// </summary>
        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            
            table.TargetBoard.CanZoom = true;
            table.TargetBoard.CanPick = true;
            table.HandView.CanZoom = true;
            table.HandView.CanPick = true;
            table.HandView.CanHover = true;
        }

        override protected void Cleanup()
        {
            Table table = Table.Instance;
            
            table.TargetBoard.CanZoom = false;
            table.TargetBoard.CanPick = false;
            table.HandView.CanZoom = false;
            table.HandView.CanPick = false;
            table.HandView.CanHover = false;
        }

        /// <summary>
        /// Both selection messages end in the table's WarnOtherPlayerTurn call instead of acting on
        /// the chosen card.
        /// </summary>
        public void HandleMessage(SelectTargetCard message)
        {
            Table.Instance.WarnOtherPlayerTurn();
        }

        public void HandleMessage(SelectHandCard message)
        {
            Table.Instance.WarnOtherPlayerTurn();
        }
    }
}
