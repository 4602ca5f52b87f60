/*
 * Toggle-based setup slot that shows a character's portrait, name and chosen variant titles, or a
 * random placeholder when the id is Undefined. Turning the toggle on raises _onSelectedEvent with
 * the slot's player and slot indices, while turning it off raises nothing. Selected sets the
 * toggle from code while _suppressEvents is held, so OnValueChanged ignores that change when the
 * toggle reports it.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	public class EditCharacterButton : MonoBehaviour
	{
		[System.Serializable]
		public class SelectedEvent : UnityEvent<int, int> { }

		[SerializeField] Toggle _toggle = default;
		public Toggle Toggle
		{
			get { return _toggle; }
			private set { _toggle = value; }
		}

		[SerializeField] int _playerIndex;
		[SerializeField] int _slotIndex;
		[SerializeField] SelectedEvent _onSelectedEvent = new SelectedEvent();

		[SerializeField] Image _portraitImage = default;
		[SerializeField] TextMeshProUGUI _nameLabel = default;

		[SerializeField] LocalizedText[] _variants = default;

		bool _suppressEvents = false;

		CharacterId _characterId = CharacterId.Undefined;
		public CharacterId CharacterId
		{
			get { return _characterId; }
			set
			{
				_characterId = value;

				if (_characterId == CharacterId.Undefined)
				{
					_portraitImage.sprite = AppManager.Instance.RandomCharacterPortrait;
					// When the label carries a LocalizedText, the key is handed to it. Otherwise
					// the string is looked up once and written as plain text.
					LocalizedText localizedText = _nameLabel.GetComponent<LocalizedText>();
					if (localizedText != null)
					{
						localizedText.Set(StringDomain.UI, "Setup-Character-Random", null);
					}
					else
					{
						_nameLabel.text = LocalizationManager.GetString(StringDomain.UI, "Setup-Character-Random");
					}
				}
				else
				{
					AppManager appManager = AppManager.Instance;
					// No variant list is passed, so the portrait is chosen without variants.
					_portraitImage.sprite = appManager.GetSquarePortrait(_characterId, null);

					CharacterDeck characterDeck = StaticData.CharacterDecks[(int)_characterId];
					LocalizedText localizedText = _nameLabel.GetComponent<LocalizedText>();
					if (localizedText != null)
					{
						localizedText.Set(StringDomain.CharDeck, characterDeck.StringKey + "-Name", null);
					}
					else
					{
						_nameLabel.text = LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Name");
					}
				}
			}
		}

		public bool Selected
		{
			get { return _toggle.isOn; }
			set
			{
				_suppressEvents = true;
				_toggle.isOn = value;
				_suppressEvents = false;
			}
		}

		public void OnValueChanged(bool value)
		{
			if (!value) return;
			if (_suppressEvents) return;

			_onSelectedEvent.Invoke(_playerIndex, _slotIndex);
		}

		public void SetPlayerIndex(int val)
		{
			_playerIndex = val;
		}

		public void SetVariants(List<int> variants)
		{
			int i = 0;
			// An empty list or an Undefined character skips filling and leaves i at 0, so the loop
			// below hides every label.
			if (variants.Count > 0 && _characterId != CharacterId.Undefined)
			{
				CharacterDeck characterDeck = StaticData.CharacterDecks[(int)_characterId];

				// Example: three labels and variants [2] set label 0 to the deck key plus
				// "-Variant-2-Title" and hide labels 1 and 2.
				for (; i < Mathf.Min(_variants.Length, variants.Count); i++)
				{
					LocalizedText text = _variants[i];

					text.Key = characterDeck.StringKey + "-Variant-" + variants[i] + "-Title";
					text.gameObject.SetActive(true);
				}
			}

			for (; i < _variants.Length; i++)
			{
				_variants[i].gameObject.SetActive(false);
			}
		}
	}
}
