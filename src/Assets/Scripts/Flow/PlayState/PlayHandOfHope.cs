/*
 * Runs a stunt on one target chosen through PromptHandOfHope. A StuntUsed message deals 3 damage
 * to that target, then moves whatever card occupies its slot to column 0 of the same row. A
 * StuntCanceled message undoes the stunt use, and either message ends the state.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayHandOfHope : PlayStateNode
	{
		public PlayHandOfHope(CharacterId characterId)
		{
			this._characterId = characterId;
		}

		public override void Start()
		{
			this.RegisterHandlers(this);
			if (Session.Instance.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new PromptHandOfHope());
			}
		}

		public override void EndGame()
		{
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				base.End();
			}
		}

		public void HandleMessage(StuntUsed message)
		{
			GameState gameState = Session.Instance.GameState;
			if (this._characterId == CharacterId.Sanya)
			{
				Character character = gameState.GetCharacterForId(CharacterId.Sanya);
				character.StuntUsed = true;
				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.Sanya, true));
			}
			TargetRow targetRow;
			int column;
			TargetCard cardDamaged = gameState.BookDeck.Cards[message.Target];
			// The row and column found here are reused after the damage, so the card that is moved
			// is whichever one sits in that slot once DamageTarget has run.
			TargetState cardDamagedState = gameState.FindTargetCard(message.Target, out targetRow, out column);
			GameLog.Instance.LogDamageTarget(this._characterId, cardDamagedState.CardId, 3);
			PlayerActionHelper.DamageTarget(cardDamaged, cardDamagedState, 3);
			TargetState cardMovedState = gameState.GetTargetState(targetRow, column);
			// The destination is column 0; the move is logged against the active character, not
			// against _characterId.
			GameLog.Instance.LogMoveCard(gameState.ActiveCharacterId, cardMovedState.CardId, column, 0);
			PlayerActionHelper.MoveCard(targetRow, column, targetRow, 0);
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			base.End();
		}

		public void HandleMessage(StuntCanceled message)
		{
			PlayerActionHelper.CancelStuntUse();
			base.End();
		}

		[SerializeField]
		private CharacterId _characterId;
	}
}
