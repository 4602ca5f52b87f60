/*
 * Shows the character chosen for one player slot: a portrait, a localized name, and up to as many
 * variant titles as the variants section has children. Assigning CharacterId refreshes the
 * portrait and name and hides every variant title, so SetVariants must be called after the id is
 * set. An undefined id shows the random-character portrait and label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class CharacterRowDisplay : MonoBehaviour
    {
        [SerializeField] private int _playerIndex;
        [SerializeField] private int _slotIndex;
        [SerializeField] private Image _portraitImage;
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private RectTransform _variantsSection;

        private CharacterId _characterId = CharacterId.Undefined;
        public CharacterId CharacterId
        {
            get { return _characterId; }
            set {
                _characterId = value;
                SetNameAndPortrait();
            }
        }

        private void SetNameAndPortrait()
        {
            AppManager appManager = AppManager.Instance;
            if (_characterId == CharacterId.Undefined)
            {
                _portraitImage.sprite = appManager.RandomCharacterPortrait;
                // A LocalizedText component, when present, is given the domain and key so it
                // supplies the text; otherwise the string is looked up and written once.
                LocalizedText localized = _nameLabel.GetComponent<LocalizedText>();
                if (localized != null)
                {
                    localized.Domain = StringDomain.UI;
                    localized.Key = "Setup-Character-Random";
                }
                else
                {
                    _nameLabel.text = LocalizationManager.GetString(StringDomain.UI, "Setup-Character-Random");
                }
            }
            else
            {
                _portraitImage.sprite = appManager.GetSquarePortrait(_characterId);
                CharacterDeck deck = StaticData.CharacterDecks[(int)_characterId];

                LocalizedText localized = _nameLabel.GetComponent<LocalizedText>();
                if (localized != null)
                {
                    localized.Domain = StringDomain.CharDeck;
                    localized.Key = deck.StringKey + "-Name";
                }
                else
                {
                    _nameLabel.text = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
                }
            }

            // Passing an empty list hides every variant title.
            SetVariants(new List<int>());
        }

        public int PlayerIndex
        {
            get
            {
                return _playerIndex;
            }
        }
        public void SetPlayerIndex(int val)
        {
            _playerIndex = val;
        }

        public void SetVariants(List<int> variants)
        {
            int index = 0;
            // Variant titles need a deck, so for an undefined character index stays at 0 and every
            // child is hidden.
            if (variants.Count > 0 && _characterId != CharacterId.Undefined)
            {
                CharacterDeck deck = StaticData.CharacterDecks[(int)_characterId];
                // Fills children in order up to the smaller count. For example, three children and
                // variants [2, 5] set keys StringKey-Variant-2-Title and StringKey-Variant-5-Title
                // on children 0 and 1, and the next loop hides child 2.
                for (; index < Math.Min(_variantsSection.childCount, variants.Count); index++)
                {
                    LocalizedText localized = _variantsSection.GetChild(index).GetComponent<LocalizedText>();
                    localized.Key = deck.StringKey + "-Variant-" + variants[index] + "-Title";
                    localized.gameObject.SetActive(true);
                }
            }

            for (; index < _variantsSection.childCount; index++)
            {
                _variantsSection.GetChild(index).gameObject.SetActive(false);
            }
        }
    }
}
