/*
 * Lets the active player move any card of the given type within range. The local player gets a
 * type-filtered prompt and a remote turn shows a wait message. The CardMoved message then applies,
 * logs and animates the move before the node ends. Unlike the single-card move, nothing here ends
 * the node early, so it always waits for a message or for EndGame.
 */
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.Flow.ViewState;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class MoveTypeCard : PlayStateNode
	{
		[SerializeField]
		private TargetType _cardType;
		[SerializeField]
		private int _range;

		private ViewStateNode _promptOrWaitState;

		public MoveTypeCard(TargetType cardType, int range)
		{
			_cardType = cardType;
			_range = range;
		}

		public override void Start()
		{
			RegisterHandlers(this);

			Session session = Session.Instance;
			GameState state = session.GameState;

			if(session.ActivePlayerIsLocal)
			{
				_promptOrWaitState = new PromptMoveTypeCard(_cardType, _range);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
			else
			{
				_promptOrWaitState = new WaitWithMessage("Play-Wait-Move-Card", state.ActiveCharacterId);
				ViewSequencer.Instance.EnqueueState(_promptOrWaitState);
			}
		}

		/// <summary>
		/// Only a remote turn's wait view and node are ended here; a local turn is left as it is.
		/// </summary>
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
				TargetState state = Session.Instance.GameState.GetTargetState(payload.Row, payload.Slot0);
				GameLog.Instance.LogMoveCard(Session.Instance.GameState.ActiveCharacterId, state.CardId, payload.Slot0, payload.Slot1);
				Session.Instance.GameState.MoveCard(payload.Row, payload.Slot0, payload.Row, payload.Slot1);
				ViewSequencer.Instance.EnqueueState(new ShowMoveTypeCardResult(payload.Row, payload.Slot0, payload.Slot1));
			}

			if(_promptOrWaitState != null)
			{
				_promptOrWaitState.End();
				_promptOrWaitState = null;
			}
			End();
		}
	}
}
