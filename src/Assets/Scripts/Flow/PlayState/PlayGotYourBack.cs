/*
 * Runs a stunt in which the local active player picks one character, who then draws a card from
 * their discard pile into hand. A CharactersSelected message either cancels the stunt when nothing
 * was picked, or marks it used and decides, from the local seat and the game type, who is shown
 * the draw prompt. The picked turn is kept in _drawTurn until a CardsSelected message performs the
 * draw and ends the state.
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
	public class PlayGotYourBack : PlayStateNode
	{
		public PlayGotYourBack(CharacterId characterId)
		{
			this._characterId = characterId;
		}

		public override void Start()
		{
			this.RegisterHandlers(this);
			Session session = Session.Instance;
			GameState gameState = Session.Instance.GameState;
			if (session.ActivePlayerIsLocal)
			{
				// Only characters accepted by FilterCharactersWithDiscards are offered, so a
				// character whose only discard is the locked action card cannot be picked.
				ViewSequencer.Instance.EnqueueState(new PromptSelectCharacters(StringDomain.CharDeck, "CR-Stunt-Title", "Play-Pick-Character-Draw-From-Discard", 1, true, true, true, new Func<CharacterId, bool>(FilterCharactersWithDiscards)));
			}
		}

		public override void EndGame()
		{
			if (!Session.Instance.ActivePlayerIsLocal)
			{
				if (this._promptOrWaitState != null)
				{
					this._promptOrWaitState.End();
					this._promptOrWaitState = null;
				}
				base.End();
			}
		}

		/// <summary>
		/// Returns true at the first discard that is not the locked action card, matched by both
		/// deck id and card id; returns false for an empty pile or one holding only the locked
		/// card. Example: discards {locked card, X} skip the first entry and return true at X.
		/// </summary>
		public static bool FilterCharactersWithDiscards(CharacterId characterId)
		{
			GameState gameState = Session.Instance.GameState;
			Character character = gameState.GetCharacterForId(characterId);
			for (int i = 0; i < character.Discards.Count; i++)
			{
				if (Session.Instance.GameState.LockedActionCardDeckId == character.Discards[i].DeckId)
				{
					if (Session.Instance.GameState.LockedActionCardId == character.Discards[i].CardId)
					{
						continue;
					}
				}
				return true;
			}
			return false;
		}

		public void HandleMessage(CharactersSelected message)
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;
			if (message.Characters.Count > 0)
			{
				if (this._characterId == CharacterId.CarlosRamirez)
				{
					Character character = gameState.GetCharacterForId(this._characterId);
					character.StuntUsed = true;
					ViewSequencer.Instance.EnqueueState(new FlipStuntCard(this._characterId, true));
				}
				this._drawTurn = message.Characters[0];
				// The draw prompt is shown directly only when the picked character matches this
				// client's player index and character index.
				bool drawTurnIsLocal = session.CurrentLocalPlayerIdx == this._drawTurn.PlayerIdx && session.CurrentLocalCharacterIdx == this._drawTurn.CharacterIdx;
				if (drawTurnIsLocal)
				{
					this._promptOrWaitState = new PromptDrawFromDiscardToHand(this._drawTurn.PlayerIdx, this._drawTurn.CharacterIdx, 1);
					ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
				}
				else
				{
					switch (session.GameState.GameType)
					{
						case GameType.Solitaire:
						{
							this._promptOrWaitState = new PromptDrawFromDiscardToHand(this._drawTurn.PlayerIdx, this._drawTurn.CharacterIdx, 1);
							ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
							break;
						}
						case GameType.Hotseat:
						{
							Debug.LogFormat("Hotseat - draw does not go to local character.", new object[0]);
							// In hotseat play, a turn change to the drawing character is shown
							// before its prompt; a turn change back to the local seat follows
							// unless AdvanceTurn is next on the play sequencer.
							ViewSequencer.Instance.EnqueueState(new ShowTurnChange(this._drawTurn.PlayerIdx, this._drawTurn.CharacterIdx, false));
							ViewSequencer.Instance.EnqueueState(new Delay(0.01f));
							this._promptOrWaitState = new PromptDrawFromDiscardToHand(this._drawTurn.PlayerIdx, this._drawTurn.CharacterIdx, 1);
							ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
							if (!(PlaySequencer.Instance.PeekState() is AdvanceTurn))
							{
								ViewSequencer.Instance.EnqueueState(new ShowTurnChange(session.CurrentLocalPlayerIdx, session.CurrentLocalCharacterIdx, false));
							}
							break;
						}
						case GameType.Lan:
						case GameType.Direct:
						case GameType.Online:
						{
							Debug.LogFormat("Draw does not go to local character.", new object[0]);
							CharacterId characterId = gameState.GetCharacterId(this._drawTurn.PlayerIdx, this._drawTurn.CharacterIdx);
							CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
							string characterDeckKey = characterDeck.StringKey;
							string nickname = MIMELIO.Core.LocalizationManager.GetString(StringDomain.CharDeck, characterDeckKey + "-Nickname");
							// The message key ends with the drawing character's Gender value, and
							// the nickname is passed as its argument.
							this._promptOrWaitState = new WaitWithMessage("Play-Wait-Draw-Discard-" + characterDeck.Gender.ToString(), new string[]
							{
								nickname
							});
							ViewSequencer.Instance.EnqueueState(this._promptOrWaitState);
							break;
						}
					}
				}
				// AdvanceTurn is queued now, before any card is drawn; this state stays open until
				// CardsSelected arrives.
				PlaySequencer.Instance.EnqueueState(new AdvanceTurn());
			}
			else
			{
				PlayerActionHelper.CancelStuntUse();
				base.End();
			}
		}

		public void HandleMessage(CardsSelected message)
		{
			// An empty card selection draws nothing, but the view state and this node are still
			// ended.
			if (message.Cards.Count > 0)
			{
				PlayerActionHelper.DrawFromDiscardsToHand(this._drawTurn, message.Cards);
			}
			if (this._promptOrWaitState != null)
			{
				this._promptOrWaitState.End();
			}
			base.End();
		}

		[SerializeField]
		private CharacterId _characterId;

		[SerializeField]
		private Turn _drawTurn;

		private ViewStateNode _promptOrWaitState;
	}
}
