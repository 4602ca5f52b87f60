/*
 * Integer stepper with up and down buttons that keeps its value between Min and Max and disables
 * each button at its bound. Setting Min or Max pulls the value inside the new bound, setting Value
 * does not clamp, and Start clamps once. OnIncrement and OnDecrement fire only on button presses
 * and carry the new value.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class NumberSpinner : MonoBehaviour
    {
        [Serializable]
        public class NumberSpinnerEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private Button _incrementButton;

        [SerializeField]
        private Button _decrementButton;

        [SerializeField]
        private TextMeshProUGUI _numberDisplay;

        public NumberSpinnerEvent OnIncrement;
        public NumberSpinnerEvent OnDecrement;

        private int _min;
        private int _max;
        private int _value;
        private int _interval = 1;
        public int Min {
            get { return _min; }
            set {
                _min = value;
                if (_min > _value)
                    _value = _min;
                UpdateDisplay();
            }
        }
        public int Max {
            get { return _max; }
            set {
                _max = value;
                if (_max < _value)
                    _value = _max;
                UpdateDisplay();
            }
        }
        /// <summary>
        /// No clamping happens here: with Max 10, setting 15 shows 15 and leaves only the decrement
        /// button enabled.
        /// </summary>
        public int Value {
            get { return _value; }
            set {
                _value = value;
                UpdateDisplay();
            }
        }
        public int Interval {
            get { return _interval; }
            set { _interval = value; }
        }

        private void UpdateDisplay() {
            _numberDisplay.text = _value.ToString();
            _incrementButton.interactable = _value < _max;
            _decrementButton.interactable = _value > _min;
        }

        /// <summary>
        /// Both bounds start at 0, so if Min and Max are still unset when Start runs, the value is
        /// clamped to 0.
        /// </summary>
        public void Start() {
            if (_value > _max)
                _value = _max;
            if (_value < _min)
                _value = _min;

            UpdateDisplay();
        }

        /// <summary>
        /// Steps by Interval and stops at Max. With Max 10, Interval 3 and value 9, the result is
        /// 10 rather than 12, and OnIncrement receives 10.
        /// </summary>
        public void OnUpButton() {
            if (_value == _max)
                return;
            _value += _interval;
            if (_value > _max)
                _value = _max;
            UpdateDisplay();

            if (OnIncrement != null)
                OnIncrement.Invoke(_value);
        }

        /// <summary>
        /// Works like OnUpButton in the other direction; a press at Min does nothing and fires no
        /// event.
        /// </summary>
        public void OnDownButton() {
            if (_value == _min)
                return;
            _value -= _interval;
            if (_value < _min)
                _value = _min;
            UpdateDisplay();
            
            if (OnDecrement != null)
                OnDecrement.Invoke(_value);
        }
    }
}
