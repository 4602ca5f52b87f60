/*
 * When a target with the WintersWrath special is on the board, this disables the other target row,
 * shows the WintersWrath card, marks every card in the disabled row Inactive and queues a flip for
 * each. With no such target it just ends.
 */
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.PlayState;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class SetupWintersWrath : PlayStateNode
	{
		public override void Start()
		{
			GameState gameState = Session.Instance.GameState;
			TargetState ts;
			if(Session.Instance.GameState.FindTargetWithSpecial<WintersWrath>(out ts))
			{
				TargetRow activeRow;
				int colIdx;
				gameState.FindTargetCard(ts.CardId, out activeRow, out colIdx);

				// Clear the row not containing the target with winter's wrath
				TargetRow emptyRow = TargetRow.Upper;
				// The row without the WintersWrath target is the one disabled.
				if(activeRow == TargetRow.Upper)
				{
					emptyRow = TargetRow.Lower;
				}

				gameState.DisableRow(emptyRow);

				// flip cards
				ViewSequencer.Instance.EnqueueState(new ShowDetailCard(ts, true));
				// Every slot of the disabled row is read and marked Inactive. Inactive targets are
				// skipped by other nodes' target searches, such as IsRightType and the Captain of
				// the Wardens scan.
				for(int i = 0; i < GameState.MaxTargetSlots; ++i)
				{
					TargetState card = gameState.GetTargetState(emptyRow, i);
					card.Inactive = true;
					ViewSequencer.Instance.EnqueueState(new FlipTargetCard(card.CardId, false));
				}
			}

			End();
		}
	}
}
