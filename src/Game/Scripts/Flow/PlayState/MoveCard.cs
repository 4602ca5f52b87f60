/*
 * Lets the active player move one specific target card within its row. The local player is
 * prompted, while a remote player's turn shows a wait message. Either way, the move arrives as a
 * CardMoved message that updates game state, logs the move and queues its animation. The node ends
 * at once if the card is not in play, is inactive, or sits alone in its row.
 */
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class MoveCard: PlayStateNode
	{
		[SerializeField]
		private int _cardId;
		[SerializeField]
		private int _range;
		[SerializeField]
		private bool _canDeselectSource;

		private ViewStateNode			_promptOrWaitState;

		public MoveCard(int card, int range, bool canDeselectSource)
		{
			_cardId = card;
			_range = range;
			_canDeselectSource = canDeselectSource;
		}

		public override void Start ()
		{
			Session session = Session.Instance;
			GameState state = session.GameState;

			// If we can't move or there's only one choice, we're done
			TargetRow row;
			int slot;
			TargetState targetState = state.FindTargetCard(_cardId, out row, out slot);
			// A missing or inactive card ends the node before any handler is registered.
			if(targetState == null || targetState.Inactive)
			{
				End();
				return;
			}

			RegisterHandlers(this);

			if(state.GetRowLength(row) == 1)
			{
				End();
				return;
			}

			if(session.ActivePlayerIsLocal)
			{
				_promptOrWaitState = new PromptMoveCard(_cardId, _range, _canDeselectSource);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
			else
			{
				_promptOrWaitState = new WaitWithMessage("Play-Wait-Move-Card", state.ActiveCharacterId);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
		}

		public override void EndGame()
		{
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				if(_promptOrWaitState != null)
				{
					_promptOrWaitState.End();
					_promptOrWaitState = null;
				}
				End();
			}
		}

		public void HandleMessage(CardMoved payload)
		{
			if (!payload.Skip)
			{
				// The card id is read from Slot0 before the move, so the log names the card that
				// moved. The move always stays within payload.Row.
				TargetState state = Session.Instance.GameState.GetTargetState(payload.Row, payload.Slot0);
				GameLog.Instance.LogMoveCard(Session.Instance.GameState.ActiveCharacterId, state.CardId, payload.Slot0, payload.Slot1);
				Session.Instance.GameState.MoveCard(payload.Row, payload.Slot0, payload.Row, payload.Slot1);
				ViewSequencer.Instance.EnqueueState(new ShowMoveTypeCardResult(payload.Row, payload.Slot0, payload.Slot1));
			}

			// The prompt or wait view is closed whether or not the move was skipped.
			if(_promptOrWaitState != null)
			{
				_promptOrWaitState.End();
				_promptOrWaitState = null;
			}
			End();
		}
	}
}
