/*
 * Maps an array of showdown options onto a fixed set of buttons and enables only the options the
 * player can pay for. A click broadcasts a ShowdownRoll for the chosen option against the target
 * card stored by Initialize.
 */
using MIMELIO.Net.Payload;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;

namespace MIMELIO.UI
{
    public class ShowdownRollButtons : MonoBehaviour
    {
        [SerializeField] private ShowdownOptionView[] _buttons = null;
        private int _targetCardId;
        
        public void Clear()
        {
            for(int i = 0; i < _buttons.Length; ++i)
            {
                _buttons[i].gameObject.SetActive(false);
            }
        }

        public void Initialize(int targetCardId, ShowdownOption[] showdownOptions, bool interactable)
        {
            _targetCardId = targetCardId;
            int fate = Session.Instance.GameState.AvailableFate;

            for (int i = 0; i < _buttons.Length; ++i)
            {
                if (i < showdownOptions.Length)
                {
                    var opt = showdownOptions[i];
                    _buttons[i].gameObject.SetActive(true);
                    _buttons[i].ShowdownOption = showdownOptions[i];
                    // A button is clickable only when the caller allows it and the option's FPs
                    // fit the available fate. With fate 2, an option costing 3 stays visible but
                    // disabled.
                    _buttons[i].GetComponent<Button>().interactable = interactable && opt.FPs <= fate ? true : false;
                }
                else
                {
                    _buttons[i].gameObject.SetActive(false);
                }
            }
        }

        public void OnButtonClick(int showdownOptionIndex)
        {
            // The index comes from the button's click wiring and must match the order in which
            // options were passed to Initialize.
            Session.Instance.Bridge.BroadcastMessage(new ShowdownRoll(_targetCardId, showdownOptionIndex));
        }
    }
}
