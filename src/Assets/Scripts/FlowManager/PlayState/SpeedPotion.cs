/*
 * Resolves a speed potion on the given card. If that card is found and the slot to its right is
 * occupied, the local active player gets a yes/no prompt, and a true BooleanResultSelected pushes
 * the card to the end of its row. Finish stages a one-card draw for the active character,
 * decrements TurnIdx and ends; every completion path goes through it.
 */
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class SpeedPotion : PlayStateNode
	{
		[SerializeField]
		private int _kalshazzakCard;
		/// <summary>
		/// Row and slot are not serialized; FindTargetCard fills them in Start and the message
		/// handler uses them.
		/// </summary>
		private TargetRow _kalRow;
		private int _kalSlot;

		public SpeedPotion(int kalshazzakCard)
		{
			_kalshazzakCard = kalshazzakCard;
		}

		public override void Start()
		{
			RegisterHandlers(this);

			GameState gameState = Session.Instance.GameState;
			TargetState kalshazzak = gameState.FindTargetCard(_kalshazzakCard, out _kalRow, out _kalSlot);

			if(kalshazzak != null)
			{
				// No prompt is shown when the card is at slot 5 or the next slot is empty; the
				// node finishes at once.
				if(_kalSlot == 5 || gameState.GetTargetState(_kalRow, _kalSlot + 1) == null)
				{
					Finish();
				}
				else if(Session.Instance.ActivePlayerIsLocal)
				{
					ViewSequencer.Instance.EnqueueState(new PromptSpeedPotion());
				}
			}
			else
			{
				Finish();
			}
		}

		public override void EndGame()
		{
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				End();
			}
		}

		public void HandleMessage(BooleanResultSelected message)
		{
			if(message.Result)
			{
				PlayerActionHelper.PushCardToEndOfRow(_kalRow, _kalSlot);
			}

			Finish();
		}

		private void Finish()
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;
			PlaySequencer.Instance.StageState(new DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
			gameState.TurnIdx--;

			End();
		}
	}
}
