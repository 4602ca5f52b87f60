/*
 * Runs a two-step talent: the active player first picks a character with cards in hand to discard
 * one card, then picks a character to draw one card. _isDiscarding records which step is pending,
 * so Restart issues the matching prompt again, and both picks arrive as CharactersSelected
 * messages. How the discard is prompted depends on the chosen character: it is prompted directly
 * when that character is the current local one, and otherwise according to the game type. A
 * HandCardSelected message with a deck discards and moves to the draw step; one with an Undefined
 * deck shows a decline message and ends the node.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Gameplay;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState
{
	[System.Serializable]
	public class UseFooDogTalent : PlayStateNode
	{
		[SerializeField]
		private CharacterId _discardCharacterId;

		/// <summary>
		/// Serialized so that Restart can tell which of the two prompts to show again.
		/// </summary>
		[SerializeField]
		private bool _isDiscarding;

		/// <summary>
		/// Set only for networked games, so that the HandCardSelected handler can close the wait
		/// view.
		/// </summary>
		private ViewStateNode _waitState;

		public override void Start()
		{
			RegisterHandlers(this);

			PromptSelectDiscarder();
		}

		protected override void Restart()
		{
			if(_isDiscarding)
			{
				PromptSelectDiscarder();
			}
			else
			{
				PromptSelectDrawer();
			}
		}

		public override void EndGame()
		{
			if(!Session.Instance.ActivePlayerIsLocal)
			{
				End();
			}
		}

		private void PromptSelectDiscarder()
		{
			_isDiscarding = true;
			if(Session.Instance.ActivePlayerIsLocal)
			{
				// FilterCharactersWithCards limits the choice to characters whose hand is not
				// empty.
				ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.CharDeck, "MO-Talent-Title",
					"Play-Pick-Character-Discard-Card", 1, true, true, true, FilterCharactersWithCards));
			}
		}

		private void PromptSelectDrawer()
		{
			_isDiscarding = false;
			if(Session.Instance.ActivePlayerIsLocal)
			{
				ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.UI, "Play-Select-Character-Title",
					"Play-Pick-Character-Draw-Card", 1, 1, true, true, false, null));
			}
		}

		public static bool FilterCharactersWithCards(CharacterId characterId)
		{
			GameState gameState = Session.Instance.GameState;

			return gameState.GetCharacterForId(characterId).Hand.Count > 0;
		}

		public void HandleMessage(CharactersSelected message)
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;

			if(_isDiscarding)
			{
				// An empty selection ends the node without any discard or draw.
				if(message.Characters.Count > 0)
				{
					Turn character = message.Characters[0];

					_discardCharacterId = gameState.GetCharacterId(character.PlayerIdx, character.CharacterIdx);

					// Local means both the player index and the character index match the
					// session's current local seat.
					bool local = session.CurrentLocalPlayerIdx == character.PlayerIdx && session.CurrentLocalCharacterIdx == character.CharacterIdx;

					// The step is cleared before the discard is prompted, so the next
					// CharactersSelected message is read as the draw pick.
					_isDiscarding = false;
					if(local)
					{
						ViewSequencer.Instance.EnqueueState(new PromptFooDogDiscard(_discardCharacterId, gameState.ActiveCharacterId));
					}
					else
					{
						switch(gameState.GameType)
						{
							case GameType.Solitaire:
								ViewSequencer.Instance.EnqueueState(new PromptDiscardTypeCard(ActionType.Any, _discardCharacterId, true, true));
								break;

							// Hotseat switches the view to the discarding character, waits
							// briefly, prompts the discard, then switches back to the current
							// local seat.
							case GameType.Hotseat:
								ViewSequencer.Instance.EnqueueState(new ShowTurnChange(character.PlayerIdx, character.CharacterIdx, false));
								ViewSequencer.Instance.EnqueueState(new Delay(0.01f));
								ViewSequencer.Instance.EnqueueState(new PromptFooDogDiscard(_discardCharacterId, gameState.ActiveCharacterId));
								ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
								break;

							case GameType.Lan:
							case GameType.Direct:
							case GameType.Online:
								// Networked games wait for the remote discard; the view is kept so
								// the HandCardSelected handler can close it.
								_waitState = new WaitWithMessage("Play-Wait-Discard", _discardCharacterId);
								ViewSequencer.Instance.EnqueueState(_waitState);
								break;
						}
					}
				}
				else
				{
					End();
				}
			}
			else
			{
				// Every selected character draws one card.
				for(int i = 0; i < message.Characters.Count; ++i)
				{
					Turn character = message.Characters[i];
					PlaySequencer.Instance.StageState(new DrawCards(character.PlayerIdx, character.CharacterIdx, 1));
				}

				End();
			}
		}

		public void HandleMessage(HandCardSelected message)
		{
			if(message.DeckId != CharacterId.Undefined)
			{
				if(_waitState != null)
				{
					_waitState.End();
					_waitState = null;
				}

				PlayerDiscarded(message.DeckId, message.CardId);
			}
			else
			{
				// A deck whose Number is greater than 1 gets the plural decline text, formatted
				// with the discarding character's nickname.
				bool plural = StaticData.CharacterDecks[(int)_discardCharacterId].Number > 1;
				string key = LocalizationManager.GetString(StringDomain.UI, plural ? "Play-Discard-Decline-Plural" : "Play-Discard-Decline");
				string message1 = string.Format(key, GetDiscardCharacterName());
				ViewSequencer.Instance.EnqueueState(new ShowSimpleMessage(false, message1));

				if(_waitState != null)
				{
					_waitState.End();
					_waitState = null;
				}

				End();
			}
		}

		/// <summary>
		/// The node stays open after the discard, because the draw prompt still has to be answered.
		/// </summary>
		private void PlayerDiscarded(CharacterId deckId, int cardId)
		{
			PlayerActionHelper.DiscardPlayerCard(_discardCharacterId, deckId, cardId);
			PromptSelectDrawer();
		}

		private string GetDiscardCharacterName()
		{
			// The nickname string key is the deck's StringKey with "-Nickname" appended.
			string characterKey = StaticData.CharacterDecks[(int)_discardCharacterId].StringKey;
			return LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Nickname");
		}
	}
}
