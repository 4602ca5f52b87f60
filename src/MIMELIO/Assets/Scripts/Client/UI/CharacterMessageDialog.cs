using System.Collections.Generic;
using UnityEngine;
using MIMELIO;
using System;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    /// <summary>
    /// A modal dialog that presents a message attributed to a character, possibly
    /// with additional selection mechanics.
    /// </summary>
    public class CharacterMessageDialog : Overlay
    {
        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private Image _portrait;
        [SerializeField] private RectTransform _textContainer;
        [SerializeField] private TextMeshProUGUI _lineOfText;

        private System.Action _closeCallback;
        private List<TextMeshProUGUI> _linesOfText = new List<TextMeshProUGUI>();

        private CharacterId _characterId = CharacterId.Undefined;

        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        public void OnClose()
        {
            // The callback is optional and runs before Cleanup.
            if(_closeCallback != null)
            {
                _closeCallback();
            }
            Cleanup();
        }

        /// <summary>
        /// Replaces every line with a single one. When isKey is true, text is looked up in the UI
        /// string domain first.
        /// </summary>
        public void SetText(string text, bool isKey)
        {
            if (isKey)
            {
                text = LocalizationManager.GetString(StringDomain.UI, text);
            }

            ClearText();
            AddTextLine(text);
        }


        private void OnEnable()
        {
        }

        /// <summary>
        /// Destroys the instantiated lines so that a reused dialog starts with no text.
        /// </summary>
        private void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// Initialize the dialog with the necessary information.
        /// </summary>
        /// <param name="characterId">The character portrait to display.</param>
        /// <param name="body">Body text for the dialog; may include newlines.</param>
        /// <param name="isKey">True if the body is a localization key.</param>
        /// <param name="closeButton">Close button text.</param>
        /// <param name="closeCallback">(optional) Called when the dialog is confirmed.</param>
        public void Initialize(CharacterId characterId, string body, bool isKey, string closeButton,
            System.Action closeCallback = null)
        {
            _characterId = characterId;
            // An Undefined id returns here. Title, portrait, body and close callback keep whatever
            // they held before.
            if (_characterId == CharacterId.Undefined)
                return;

            _closeCallback = closeCallback;

            CharacterDeck deck = StaticData.CharacterDecks[(int)_characterId];
            string stringKey = deck.StringKey;
            // The title key is the deck's StringKey plus "-Name", looked up in the CharDeck
            // domain.
            _titleText.text = LocalizationManager.GetString(StringDomain.CharDeck, stringKey  + "-Name");
            _portrait.sprite = AppManager.Instance.GetSquarePortrait(characterId, Session.Instance.GameState.GetCharacterVariants(characterId));
            SetText(body, isKey); 
        }

        public void AddTextLine(string item)
        {
            // Clones the template line and activates it, so the template itself can stay inactive.
            // Each clone is tracked so that ClearText can destroy it.
            var tmpText = Instantiate(_lineOfText);
            _linesOfText.Add(tmpText);
            tmpText.text = item;
            tmpText.transform.SetParent(_textContainer);

            tmpText.gameObject.SetActive(true);
        }

        public void Clear()
        {
            _characterId = CharacterId.Undefined;
            ClearText();
        }

        public void ClearText()
        {
            for(int i=0; i < _linesOfText.Count; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, but the list is emptied
                // right away.
                Destroy(_linesOfText[i].gameObject);
            }

            _linesOfText.Clear();
        }

    }
}
