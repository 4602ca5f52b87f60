/*
 * Fills a card's value row: a numeric base label, a die glyph, a star marker and an optional
 * infinity marker, each shown or hidden from the values given to Initialize. An optional name
 * label is localized once in Awake, with its authored text used as part of the lookup key.
 */
using System;
using TMPro;
using UnityEngine;
using MIMELIO.Core;

namespace MIMELIO.View
{
    public class CardValueDisplay : MonoBehaviour
    {
        private const int DiceStart = 9855;

        [SerializeField]
        private TextMeshProUGUI _baseLabel;
        [SerializeField]
        private TextMeshProUGUI _dice;
        [SerializeField]
        private GameObject _star;
        [SerializeField]
        private GameObject _infinity;
        [SerializeField]
        private TextMeshProUGUI _nameLabel;

        // Localize name label if one is being used.
        public void Awake()
        {
            if (_nameLabel != null)
            {
                // The label's prefab text is the key suffix, so text "Foo" is looked up as
                // "Cards-Foo" and then replaced by the localized result.
                _nameLabel.text = LocalizationManager.GetString(StringDomain.UI, "Cards-" + _nameLabel.text);
            }
        }

        public void Initialize(int baseVal, int diceVal, bool special, bool infinity = false)
        {
            // A zero base hides the label rather than showing "0".
            if (baseVal != 0)
            {
                _baseLabel.gameObject.SetActive(true);
                _baseLabel.text = baseVal.ToString();
            }
            else
            {
                _baseLabel.gameObject.SetActive(false);
            }

            if (diceVal != 0)
            {
                _dice.gameObject.SetActive(true);
                // The glyph is the single character whose code is DiceStart plus diceVal, so
                // diceVal 2 gives character code 9857.
                _dice.text = Convert.ToChar(DiceStart + diceVal).ToString();
            }
            else if (_dice != null)
            {
                _dice.gameObject.SetActive(false);
            }

            _star.SetActive(special);

            // The infinity marker is optional; when it is not assigned, the infinity argument is
            // ignored.
            if (_infinity != null)
            {
                _infinity.SetActive(infinity);
            }
        }
    }
}
