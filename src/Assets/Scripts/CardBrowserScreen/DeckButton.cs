/*
 * Reports which deck a button stands for when its toggle is switched on. OnToggle raises
 * OnSelected with the DeckType and Index that the code building the button has set. Text reads and
 * writes the serialized label directly.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.CardBrowserScreen
{
    public class DeckButton : MonoBehaviour
    {
        [Serializable]
        public class DeckButtonEvent : UnityEvent<DeckType, int>
        {

        }

        [SerializeField]
        private TextMeshProUGUI _label;

        public DeckButtonEvent OnSelected = new();

        public DeckType DeckType {
            get;
            set;
        }

        public int Index
        {
            get;
            set;
        }

        public string Text
        {
            get
            {
                return _label.text;
            }
            set
            {
                _label.text = value;
            }
        }

        /// <summary>
        /// Only a change to true raises OnSelected, so switching the toggle off raises nothing.
        /// </summary>
        public void OnToggle(bool val)
        {
            if(val)
            {
                OnSelected.Invoke(DeckType, Index);
            }
        }
    }
}
