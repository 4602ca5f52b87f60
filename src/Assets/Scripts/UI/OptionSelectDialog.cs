/*
 * Overlay dialog that shows a character portrait, a title, a body and one button per option, and
 * hides the unused buttons. A click passes the chosen option's index to the callback, then closes
 * the dialog through Cleanup.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class OptionSelectDialog : Overlay
    {
        [SerializeField]
        private TextMeshProUGUI _title;
        
        [SerializeField]
        private TextMeshProUGUI _body;
        
        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private Button[] _optionButtons;
        
        [SerializeField]
        private TextMeshProUGUI[] _optionText;

        private Button _activeButton;
        private Action<int> _okCallback;

        /// <summary>
        /// Maps a button index to an option index; Initialize fills it so that each index maps to
        /// itself.
        /// </summary>
        private Dictionary<int, int> _buttonOption = new Dictionary<int, int>();

        public void Initialize(CharacterId characterId, string title, string body, List<string> options, Action<int> okCallback) {
            _okCallback = okCallback;
            
            _title.text = title;
            _body.text = body;
            _portrait.sprite = AppManager.Instance.GetSquarePortrait(characterId, Session.Instance.GameState.GetCharacterVariants(characterId));

            var numActive = 0;
            // There may not be more options than _optionText entries; button i shows options[i].
            for (int i = 0; i < options.Count; ++i) {
                _optionText[i].text = options[i];
                // A second Initialize on the same instance would throw here, because Add rejects
                // keys that are already present.
                _buttonOption.Add(i, i);
                numActive++;
            }

            for (int i = numActive; i < _optionButtons.Length; ++i) {
                _optionButtons[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// index comes from the clicked button; an index with no entry throws KeyNotFoundException.
        /// </summary>
        public void OnOptionButton(int index) {
            if (_okCallback != null)
                _okCallback(_buttonOption[index]);

            Cleanup();
        }
    }
}
