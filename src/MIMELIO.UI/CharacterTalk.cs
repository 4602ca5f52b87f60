/*
 * Builds spoken hints about what the chosen character holds. For each of four action types it
 * counts that character's hand cards, picks a "none", "at least one" or "many" phrase, and adds
 * one text line per type under a container. Lines are built only while the component is enabled
 * and a character is set. Changing CharacterId destroys the old lines and rebuilds them, and
 * disabling destroys them.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
	public class CharacterTalk : MonoBehaviour
	{
		[SerializeField] RectTransform _textContainer;
		[SerializeField] TextMeshProUGUI _lineOfText;

		List<TextMeshProUGUI> _linesOfText = new List<TextMeshProUGUI>();

		CharacterId _characterId = CharacterId.Undefined;
		public CharacterId CharacterId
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

		bool _ready;
		bool _initialized;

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

			// Indexed by the integer value of ActionType, so each card's Type must be 0 to 3.
			// typeMaxes keeps the largest Range seen per type and stays 0 for types with no cards.
			int[] typeCounts = new int[4];
			int[] typeMaxes = new int[4];

			CharacterDeck characterDeck = StaticData.CharacterDecks[(int)_characterId];

			string nickname = LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Nickname");
			string number = characterDeck.Number > 1 ? "-Plural" : "-Singular";

			List<PlayerCardId> hand = Session.Instance.GameState.GetHandForCharacterId(_characterId);
			for (int i = 0; i < hand.Count; i++)
			{
				ActionCard card = StaticData.CharacterDecks[(int)hand[i].DeckId].Cards[hand[i].CardId];
				typeCounts[(int)card.Type]++;
				if (card.Range > typeMaxes[(int)card.Type]) typeMaxes[(int)card.Type] = card.Range;
			}

			for (int i = 0; i < 4; i++)
			{
				// Key example: a deck with Number 2 and no cards of type 0 gives "Talk-No-" + that
				// type's name + "-Plural". The looked-up string is a format string that receives
				// the nickname.
				string tableKey = GetTableTalkKeyFragment(typeCounts[i]) + ((ActionType)i).ToString() + number;
				string talkString = LocalizationManager.GetString(StringDomain.UI, tableKey);
				string item = string.Format(talkString, nickname);

				// Added only when the longest range among cards of this type is exactly 1. Types
				// with no cards have 0 and get no suffix.
				if (typeMaxes[i] == 1) item += " " + LocalizationManager.GetString(StringDomain.UI, "Talk-Range-Limited-" + characterDeck.Gender.ToString());

				AddItem(item);
			}

			_initialized = true;
		}

		string GetTableTalkKeyFragment(int count)
		{
			if (count == 0) return "Talk-No-";
			// The threshold is drawn anew on each call: 4 (20%), 5 (60%) or 6 (20%). A count of 5
			// therefore reads as "many" about 80% of the time and "at least one" otherwise.
			if (count < ManyCards()) return "Talk-At-Least-One-";
			return "Talk-Many-";
		}

		int ManyCards()
		{
			float rand = Random.value;
			int mean = 5;

			if (rand < 0.2f) return mean - 1;
			if (rand < 0.8f) return mean;
			return mean + 1;
		}

		void AddItem(string item)
		{
			TextMeshProUGUI line = Instantiate(_lineOfText);
			line.gameObject.SetActive(true);

			_linesOfText.Add(line);

			line.text = item;
			line.transform.SetParent(_textContainer);
			// SetParent keeps the world transform by default, which can alter the local scale, so
			// it is reset to 1.
			line.transform.localScale = Vector3.one;
		}

		void Clear()
		{
			// Does nothing unless Initialize finished, so the id is reset to Undefined only when
			// lines were built.
			if (!_initialized) return;

			for (int i = 0; i < _linesOfText.Count; i++)
			{
				Destroy(_linesOfText[i].gameObject);
			}
			_linesOfText.Clear();
			_characterId = CharacterId.Undefined;

			_initialized = false;
		}
	}
}
