/*
 * One toggle in the character pick list, showing a portrait and localized name for a character, or
 * for the random choice when the id is negative. A character whose deck products are not
 * authorized becomes locked: it gets the lock portrait and a non-interactable toggle that
 * Available can no longer change. Only user-driven switches to on are reported, by message to
 * ancestors.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class CharacterPickListItem : MonoBehaviour
    {
        [Serializable]
        class SelectedEvent : UnityEvent<CharacterId>{};

        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _portraitImage;
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private SelectedEvent _onSelectedEvent;

        private bool _suppressEvents;

        private bool _locked;
        public bool Locked { get { return _locked; } }

        private CharacterId _characterId;
        public CharacterId CharacterId
        {
            get => _characterId;
            set
            {
                _characterId = value;

                AppManager appManager = AppManager.Instance;
                // Negative ids mark the random option; non-negative ids index
                // StaticData.CharacterDecks directly.
                if (_characterId < 0)
                {
                    _portraitImage.sprite = appManager.RandomCharacterPortrait;
                    _nameLabel.text = LocalizationManager.GetString(StringDomain.UI, "Setup-Character-Random");
                }
                else
                {
                    CharacterDeck deck = StaticData.CharacterDecks[(int)_characterId];
                    if (appManager.IsAuthorized(deck.Products))
                    {
                        _portraitImage.sprite = appManager.GetSquarePortrait(_characterId);
                    }
                    else
                    {
                        _portraitImage.sprite = appManager.LockCharacterPortrait;
                        // Nothing in this class clears the lock once it is set.
                        _locked = true;
                        _toggle.interactable = false;
                    }
                    _nameLabel.text = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
                }
            }
        }

        public bool Selected
        {
            get => _toggle.isOn;
            set
            {
                // Setting isOn can raise the toggle's value-changed callback; the flag makes
                // OnValueChanged ignore that call.
                _suppressEvents = true;
                _toggle.isOn = value;
                _suppressEvents = false;
            }
        }

        public bool Available
        {
            get => _toggle.interactable;
            set
            {
                if (!_locked)
                    _toggle.interactable = value;
            }
        }

        public void OnValueChanged(bool value)
        {
            // Only a switch to on is reported, and changes made through Selected are skipped; the
            // id goes to any OnItemSelected method on this object or its ancestors.
            if (!value)
                return;
            if (_suppressEvents) return;
            SendMessageUpwards("OnItemSelected", _characterId);
        }
    }
}
