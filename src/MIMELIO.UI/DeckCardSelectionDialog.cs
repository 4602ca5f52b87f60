/*
 * Overlay where a player picks an exact number of cards from a filtered hand shown by a
 * CharacterOpenHand page, then confirms or cancels. The public Initialize sets the prompt, limits,
 * callbacks and filter, then the character and hand, and finally rebuilds the title, portrait and
 * hand page through the private Initialize, which also runs on enable. Toggled cards collect in
 * _selectedCards. In a two-player game a button switches to the owner's other character.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

using MIMELIO.Core;
using MIMELIO.Data;

namespace MIMELIO.UI
{
	public class DeckCardSelectionDialog : Overlay
	{
		[SerializeField] TextMeshProUGUI _titleText = default;
		[SerializeField] TextMeshProUGUI _promptText = default;
		[SerializeField] Image _portrait = default;
		[SerializeField] Button _switchCharactersButton = default;
		[SerializeField] CharacterOpenHand _handPage = default;
		[SerializeField] Button _okButton = default;
		[SerializeField] Button _cancelButton = default;

		bool _ready;

		bool _canSwitchCharacters;

		int _minSelections;
		int _maxSelections;

		Action<List<PlayerCardId>> _okCallback;
		Action _cancelCallback;

		CharacterId _characterId = CharacterId.Undefined;
		CharacterId _otherCharacter = CharacterId.Undefined;

		List<PlayerCardId> _selectedCards = new List<PlayerCardId>();

		List<PlayerCardId> _hand;
		public List<PlayerCardId> Hand
		{
			get { return _hand; }
			set
			{
				_hand = value;
				// The page gets HandFunc as a delegate rather than the list, so the filter runs
				// each time the page asks for cards.
				if (_ready) _handPage.Hand = HandFunc;
			}
		}

		Func<PlayerCardId,bool> _cardFilter = DefaultFilter;

		/// <summary>
		/// Ignores its characterId argument. Whichever character is shown, it returns the entries
		/// of _hand that pass _cardFilter, in order.
		/// </summary>
		List<PlayerCardId> HandFunc(CharacterId characterId)
		{
			List<PlayerCardId> playerCardIds = new List<PlayerCardId>(_hand.Count);
			for (int i = 0; i < _hand.Count; i++)
			{
				if (_cardFilter(_hand[i])) playerCardIds.Add(_hand[i]);
			}
			return playerCardIds;
		}

		public CharacterId CurrentCharacterId
		{
			get { return _characterId; }
			set
			{
				if (_characterId != value)
				{
					Clear();
					_characterId = value;

					if (_ready) Initialize();
				}
			}
		}

		static bool DefaultFilter(PlayerCardId playerCard) => true;

		public void OnSwitchCharacters()
		{
			Clear();

			// Clear has just set the id to Undefined, so this setter always sees a change and
			// rebuilds for the other character. The hand list itself stays the same.
			CurrentCharacterId = _otherCharacter;
			_handPage.CharacterId = _otherCharacter;
		}

		public void Initialize(CharacterId characterId, string prompt, List<PlayerCardId> hand, Func<PlayerCardId, bool> filter, int numCards, Action<List<PlayerCardId>> okCallback, bool canCancel, Action cancelCallback)
		{
			_promptText.text = prompt;
			_minSelections = numCards;
			_maxSelections = numCards;
			_okCallback = okCallback;
			_cancelCallback = cancelCallback;

			_selectedCards.Clear();

			_cancelButton.gameObject.SetActive(canCancel);

			_cardFilter = filter ?? DefaultFilter;

			CurrentCharacterId = characterId;
			Hand = hand;

			Initialize();
		}

		public void OnClose()
		{
			Cleanup();
		}

		void OnEnable()
		{
			_ready = true;
			Initialize();
		}

		void OnDisable()
		{
			_ready = false;
			Clear();
		}

		void Initialize()
		{
			if (_characterId == CharacterId.Undefined) return;

			_selectedCards.Clear();

			_handPage.gameObject.SetActive(false);

			CharacterDeck characterDeck = StaticData.CharacterDecks[(int)_characterId];
			string key = characterDeck.StringKey;
			_titleText.text = LocalizationManager.GetString(StringDomain.CharDeck, key + "-Name");
			_portrait.sprite = AppManager.Instance.GetSquarePortrait(_characterId, Session.Instance.GameState.GetCharacterVariants(_characterId));

			LookUpRights();

			_switchCharactersButton.gameObject.SetActive(_canSwitchCharacters);
			_handPage.gameObject.SetActive(true);
			_handPage.CharacterId = _characterId;
			// Selections are reported to OnToggleCard, and the page allows between 1 and
			// _maxSelections picks.
			_handPage.EnableSelection(1, _maxSelections, OnToggleCard);
		}

		void Clear()
		{
			_characterId = CharacterId.Undefined;
		}

		bool LookUpRights()
		{
			_canSwitchCharacters = false;

			Session session = Session.Instance;
			GameState gameState = session.GameState;

			if (gameState.NumberOfPlayers == 2)
			{
				//Two players so they can ask a teammate
				_canSwitchCharacters = true;
			}

			// The loop keeps the last of the owner's characters whose id differs from the current
			// one; with two characters, that is the partner.
			Player commanderPlayer = gameState.GetPlayerForCharacterId(_characterId);

			//Find the other character
			for(int i=0; i< commanderPlayer.Characters.Length; i++)
			{
				Character character = commanderPlayer.Characters[i];
				if(character.Id != _characterId)
				{
					_otherCharacter = character.Id;
				}
			}

			return false;
		}

		public void OnOK()
		{
			_okCallback?.Invoke(_selectedCards);
			Cleanup();
		}

		public void OnCancel()
		{
			_cancelCallback?.Invoke();
			Cleanup();
		}

		public void OnToggleCard(PlayerCardId playerCardId, bool isOn)
		{
			if (isOn)
			{
				// With a single allowed pick, choosing a new card replaces the previous one
				// instead of adding a second.
				if (_maxSelections == 1 && _selectedCards.Count == 1) _selectedCards.Clear();

				_selectedCards.Add(playerCardId);
			}
			else
			{
				_selectedCards.Remove(playerCardId);
			}

			// Minimum and maximum are both numCards. For example, with 2: one card leaves OK
			// disabled, two enable it, and a third disables it again.
			_okButton.interactable = _selectedCards.Count >= _minSelections && _selectedCards.Count <= _maxSelections;
		}
	}
}
