/*
 * Plays a targeted stunt that waits for a message, following the same prompt and handler pattern
 * as the other stunt nodes. Start registers the handlers and prompts only the local active player.
 * StuntUsed marks HarryDresden's stunt used when that is the character, deals 4 damage to the
 * chosen target and enqueues AdvanceTurn. The card keeps its place in the row. StuntCanceled
 * undoes the stunt use and ends without advancing the turn, and EndGame ends the node only for a
 * remote active player.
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
	public class PlayBlastingRod : PlayStateNode
	{
		[SerializeField]
		private CharacterId _characterId;

		public PlayBlastingRod(CharacterId characterId)
		{
			_characterId = characterId;
		}

		public override void Start()
		{
			// Registered first so the StuntUsed or StuntCanceled reply can be handled.
			this.RegisterHandlers(this);

			if (Session.Instance.ActivePlayerIsLocal)
			{
				// Player A chooses
				ViewSequencer.Instance.EnqueueState(new PromptBlastingRod());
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

			if (_characterId == CharacterId.HarryDresden)
			{
				Data.Character character = gameState.GetCharacterForId(CharacterId.HarryDresden);
				character.StuntUsed = true;

				ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.HarryDresden, true));
			}

			int targetRowIndex;
			TargetRow targetRow;
			TargetCard targetCard = gameState.BookDeck.Cards[message.Target];
			// Only the target state is used from this lookup; the row and index are not needed,
			// since nothing is moved.
			TargetState targetState = gameState.FindTargetCard(message.Target, out targetRow, out targetRowIndex);

			GameLog.Instance.LogDamageTarget(_characterId, targetState.CardId, 4);
			PlayerActionHelper.DamageTarget(targetCard, targetState, 4);
			PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			End();
		}

		public void HandleMessage(StuntCanceled message)
		{
			// Leaves the turn unadvanced, unlike the used path.
			PlayerActionHelper.CancelStuntUse();
			End();
		}
	}
}
