/*
 * Plays a targeted stunt that waits for a network or UI message instead of resolving in Start.
 * Start registers the message handlers, and only the local active player is shown a prompt; the
 * remote side waits for the resulting message. StuntUsed marks MichaelCarpenter's stunt used when
 * that is the character, deals 3 damage to the chosen target, and pushes that card to the end of
 * its row. It then enqueues AdvanceTurn. StuntCanceled undoes the stunt use and ends with no turn
 * advance. EndGame ends the node only on the remote side.
 */
using System;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayAmoracchius : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		public PlayAmoracchius(CharacterId characterId)
		{
			_characterId = characterId;
		}

		public override void Start()
		{
			// Must run before any prompt so that StuntUsed or StuntCanceled can reach this node.
			this.RegisterHandlers(this);

			if (Session.Instance.ActivePlayerIsLocal)
			{
				// Player A chooses
				ViewSequencer.Instance.StageState(new PromptAmoracchius());
			}
			else
			{
				// Player B - a snapshot update will come in so no view state needed
			}
		}

		public override void EndGame()
		{
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				End();
			}
		}

		public void HandleMessage(StuntUsed message)
		{
			GameState gameState = Session.Instance.GameState;

			if (_characterId == CharacterId.MichaelCarpenter)
			{
				Data.Character character = gameState.GetCharacterForId(CharacterId.MichaelCarpenter);
				character.StuntUsed = true;

				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.MichaelCarpenter, true));
			}

			int targetRowIndex;
			TargetRow targetRow;
			TargetCard targetCard = gameState.BookDeck.Cards[message.Target];
			// The row and index found here are the position the card is later pushed from.
			TargetState targetState = gameState.FindTargetCard(message.Target, out targetRow, out targetRowIndex);
			
			GameLog.Instance.LogDamageTarget(_characterId, targetState.CardId, 3);
			PlayerActionHelper.DamageTarget(targetCard, targetState, 3);

			// Runs after the damage is applied, moving the card from its found index to the end of
			// the same row.
			PlayerActionHelper.PushCardToEndOfRow(targetRow, targetRowIndex);

			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			End();
		}

		public void HandleMessage(StuntCanceled message)
		{
			// Ends the node without enqueuing AdvanceTurn, so cancelling does not use up the turn.
			PlayerActionHelper.CancelStuntUse();
			End();
		}

	}
}
