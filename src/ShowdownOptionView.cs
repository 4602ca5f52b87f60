/*
 * Displays one showdown option's FP, base and dice values. Each property setter stores its value
 * and rewrites its label at once, and assigning ShowdownOption copies all three values through
 * those setters.
 */
using TMPro;
using UnityEngine;
using MIMELIO.Data;
using MIMELIO.Gameplay;

namespace MIMELIO.UI
{
    public class ShowdownOptionView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _fpsLabel;

        [SerializeField]
        private TextMeshProUGUI _baseLabel;

        [SerializeField]
        private TextMeshProUGUI _diceLabel;

        private int _fps;
        private int _base;
        private int _dice;

        private ShowdownOption _showdownOption;
        
        public int FPs
        {
            get { return _fps; }
            set
            {
                _fpsLabel.text = value.ToString();
                _fps           = value;
            }
        }

        public int Base
        {
            get { return _base; }
            set
            {
                _baseLabel.text = value.ToString();
                _base           = value;
            }
        }

        public int Dice
        {
            get { return _dice; }
            set
            {
                _dice          = value;
                // The die label shows the single character that Util.GetDieChar returns for the
                // stored dice value.
                _diceLabel.text = Util.GetDieChar(_dice).ToString();
            }
        }

        public ShowdownOption ShowdownOption
        {
            get { return _showdownOption; }
            set
            {
                // Goes through the properties rather than the fields, so all three labels refresh.
                _showdownOption = value;
                FPs = value.FPs;
                Base = value.BaseVal;
                Dice = value.Dice;
            }
        }
    }
}
