/*
 * Implements a left/right option picker that slides a row of localized labels behind a display
 * area. The labels sit side by side on a shuttle whose anchors make it as wide as all the options
 * together, and its horizontal offset decides which label shows. The arrow buttons animate the
 * shuttle one step at a time, while SetSelectedIndex jumps straight there. Both keep the buttons'
 * interactable state matched to the ends of the list.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;

namespace MIMELIO.UI {
    public class HorizontalSelect : MonoBehaviour {
        [SerializeField]
        private string[] _options;
        [SerializeField]
        private int _selectedIndex;
        [SerializeField]
        private Button _leftButton;
        [SerializeField]
        private Button _rightButton;
        [SerializeField]
        private RectTransform _displayArea;
        [SerializeField]
        private RectTransform _shuttle;
        private Text[] _labels;
        [SerializeField]
        private float _transitionTime = 0.25f;

        //-- Monobehaviour Callbacks -----

        public int SelectedIndex { 
            get {
                return _selectedIndex;
            }
            set {
                SetSelectedIndex(value);
            }
        }

        private void Start() {
            // Anchoring from -index to n-index makes the shuttle n parent widths wide: with 3
            // options and index 1 that is -1 to 2, which puts label 1 inside the parent.
            _shuttle.anchorMin = new Vector2(-_selectedIndex, 0);
            _shuttle.anchorMax = new Vector2(_options.Length - _selectedIndex, 1);
            _labels = new Text[_options.Length];
            // The shuttle's first child is the label template; it is reused as label 0 and cloned
            // for the rest, so _options needs at least one entry.
            _labels[0] = _shuttle.GetChild(0).GetComponent<Text>();
            for (int i = 1; i < _options.Length; i++) {
                Text textClone = Instantiate(_labels[0]);
                textClone.transform.SetParent(_shuttle,false);
                _labels[i] = textClone;
            }
            for (int i = 0; i < _options.Length; i++) {
                _labels[i].text = LocalizationManager.GetString(StringDomain.UI, _options[i]);
                RectTransform labelTransform = (RectTransform) _labels[i].transform;
                labelTransform.anchoredPosition = new Vector2(0,0);
                // Each label takes an equal 1/n share of the shuttle, so each label is one parent
                // width wide.
                labelTransform.anchorMin = new Vector2(((float) i) / _options.Length, 0);
                labelTransform.anchorMax = new Vector2((i + 1.0f) / _options.Length, 1);
            }

            _leftButton.interactable = _selectedIndex != 0;
            _rightButton.interactable = _selectedIndex < _options.Length - 1;
        }

        public void GoRight() {
            if (_selectedIndex == _options.Length - 1) return;

            _selectedIndex++;
            AnimateToSelectedIndex();
            _rightButton.interactable = _selectedIndex < _options.Length - 1;
            _leftButton.interactable = true;
        }

        public void GoLeft() {
            if (_selectedIndex == 0) return;

            _selectedIndex--;
            AnimateToSelectedIndex();
            _leftButton.interactable = _selectedIndex != 0;
            _rightButton.interactable = true;
        }

        public void SetSelectedIndex(int newValue) {
            // Moves without animation and cancels any running slide, so the slide cannot overwrite
            // the new anchors.
            if (newValue == _selectedIndex) return;

            _selectedIndex = newValue;
            LeanTween.cancel(gameObject);
            _shuttle.anchorMin = new Vector2(-_selectedIndex,0);
            _shuttle.anchorMax = new Vector2(_options.Length-_selectedIndex,1);
            _leftButton.interactable = _selectedIndex != 0;
            _rightButton.interactable = _selectedIndex < _options.Length - 1;
        }

        private void AnimateToSelectedIndex() {
            LeanTween.cancel(gameObject);

            Vector2 aMin = _shuttle.anchorMin;
            Vector2 aMax = _shuttle.anchorMax;
            // Tweens only the x offset, from its current value to -index, and keeps the shuttle's
            // width at n.
            LeanTween.value(gameObject, (float val) => {
                aMin.x = val;
                aMax.x = _options.Length + val;
                _shuttle.anchorMin = aMin;
                _shuttle.anchorMax = aMax;
            }, aMin.x, -_selectedIndex, _transitionTime);
        }
    }
}
