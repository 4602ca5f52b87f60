/*
 * Asks whoever owns _characterId's deck to discard a card of _actionType, and ends once the
 * discard has been handled. Start decides locality by comparing the deck owner's player and
 * character indices with the session's current local ones. A local owner is prompted directly.
 * Otherwise the behaviour depends on the game type: solitaire prompts with its final flag set, and
 * hotseat switches the shown player to the discarder and prompts. Networked games show a wait
 * message, kept in _waitState so a handler or EndGame can close it. Either selection message
 * discards through PlayerActionHelper and ends the node.
 */
using System;
using MIMELIO.Core;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[Serializable]
	public class PlayerDiscardTypeCard : PlayStateNode
	{
		[SerializeField]
		private ActionType _actionType;

		[SerializeField]
		private CharacterId _characterId;

		/// <summary>
		/// Set only in the networked branch; the handlers and EndGame end it and clear it.
		/// </summary>
		private ViewStateNode _waitState;

		public PlayerDiscardTypeCard(ActionType actionType, CharacterId characterId)
		{
			_actionType = actionType;
			_characterId = characterId;
		}

		public override void Start()
		{
			this.RegisterHandlers(this);

			Session session = Session.Instance;
			bool local = false;

			GameState gameState = Session.Instance.GameState;

			// Figure out which player is active.
			int activeCharacterIdx = gameState.GetTurnIdxForCharacterId(_characterId);
			// Turns _characterId into a turn index and back; the result is the character passed to
			// every prompt.
			CharacterId activeCharacterId = gameState.GetCharacterIdForTurnIdx(activeCharacterIdx);

			int ownerPlayerIdx;
			int ownerCharacterIdx;
			gameState.FindOwnerOfDeck(activeCharacterId, out ownerPlayerIdx, out ownerCharacterIdx);

			// Figure out which player owns the discarding deck and whether it is local.
			int localPlayerIdx;
			int localCharacterIdx;
			session.GameState.FindOwnerOfDeck(_characterId, out localPlayerIdx, out localCharacterIdx);
			// Local means both the player index and the character index match the session's
			// current local pair.
			local = session.CurrentLocalPlayerIdx == localPlayerIdx && session.CurrentLocalCharacterIdx == localCharacterIdx;

			
			if (local)
			{
				ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(_actionType, activeCharacterId, false, false));
			}
			else
			{
				GameType gameType = session.GameState.GameType;
				switch (gameType)
				{
					case GameType.Solitaire:
						ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(_actionType, activeCharacterId, false, true));
						break;

					case GameType.Hotseat:
						// Need to show the discarding player.
						ViewSequencer.Instance.EnqueueState(new ShowTurnChange(localPlayerIdx, localCharacterIdx, false));
						ViewSequencer.Instance.EnqueueState(new Delay(0.01f));
						// The short delay sits between the turn change and the prompt, so the two
						// are shown in order.
						ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(_actionType, activeCharacterId, false, false));
						// The view is switched back to the current local player, unless the next
						// play state is AdvanceTurn.
						if((PlaySequencer.Instance.PeekState() is AdvanceTurn) == false)
						    ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
						break;

					case GameType.Lan:
					case GameType.Direct:
					case GameType.Online:

						string characterStringKey = StaticData.CharacterDecks[(int) _characterId].StringKey;
						// The nickname is looked up with the deck's string key plus "-Nickname"
						// and formatted into the wait message.
						string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterStringKey + "-Nickname"); 
							
						string message = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Wait-Discard"),characterName);
						_waitState = new WaitWithMessage(message);
						ViewSequencer.Instance.EnqueueState(_waitState);
						break;
				}

			}

		}

		public override void EndGame()
		{
			// Only the remote case is handled; the wait message is closed before the node ends.
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				if (_waitState != null)
				{
					_waitState.End();
					_waitState = null;
				}
				
				End();
			}
		}

		public void HandleMessage(HandCardSelected message)
		{
			// The discard goes to _characterId, with the deck and card taken from the message.
			PlayerActionHelper.DiscardPlayerCard(_characterId, message.DeckId, message.CardId);

			if (_waitState != null)
			{
				_waitState.End();
			}
			_waitState = null;

			End();
		}

		public void HandleMessage(CardsSelected message)
		{
			// Only the first entry of the selection is discarded.
			PlayerActionHelper.DiscardPlayerCard(_characterId, message.Cards[0].DeckId, message.Cards[0].CardId);

			End();
		}
	}
}
