/*
 * Shows one character as a round portrait button with an active overlay, a spinning indicator and
 * a numeric counter. AssignCharacter binds it to a player index and a character index in the
 * session's game state and loads the portrait. IsActive starts or stops an endless spinner tween.
 * The static FindAllyButton looks up a character's button in the table's ally bar, and the overlay
 * and portrait drawing are virtual so subclasses can change them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.View;

namespace MIMELIO.UI {
    public class HeroButton : MonoBehaviour {
        [SerializeField]
        protected Image _portrait;
        [SerializeField]
        protected Image _activeOverlay;
        [SerializeField]
        protected Image _activeSpinner;
        [SerializeField]
        protected TextMeshProUGUI _counter;

        private bool _isActive;

        /// <summary>
        /// These defaults mark an unbound button; OnEnable and OnDisable return early while
        /// _characterId is below zero.
        /// </summary>
        protected CharacterId _characterId = CharacterId.Undefined;
        protected int _playerIdx = -1;
        protected int _characterIdx = -1;
        protected int _counterValue = -1;

        //-- Monobehaviour Callbacks -----

        public TextMeshProUGUI Counter { get { return _counter; } }
        public CharacterId CharacterId { get { return _characterId; } }
        public int PlayerIdx { get { return _playerIdx; } }
        public int CharacterIdx { get { return _characterIdx; } }
        /// <summary>
        /// The appearance is redrawn only when the value changes, so setting the same value again
        /// does not restart the spinner.
        /// </summary>
        public bool IsActive {
            get => _isActive;
            set {
                if (_isActive == value) return;
                _isActive = value;
                UpdateActiveAppearance();
            }
        }

        /// <summary>
        /// The counter shows only for values above zero; because it starts at -1, the first set to
        /// any other value always updates the text.
        /// </summary>
        public int CounterValue {
            get => _counterValue;
            set {
                if (_counterValue == value) return;
                _counterValue = value;
                _counter.text = _counterValue.ToString();
                _counter.gameObject.SetActive(value > 0);
            }
        }

        void OnEnable() {
            // Redraws on enable because disabling cancels the spinner tween, so a button that is
            // still active needs its spin started again.
            if (_characterId < 0) return;
            UpdateActiveAppearance();
            UpdatePortraitAppearance();
        }

        void OnDisable() {
            if (_characterId < 0) return;
            if (_activeSpinner) {
                LeanTween.cancel(_activeSpinner.gameObject);
            }
        }

        //-- Internal Rendering -----

        private void UpdateActiveAppearance() {
            // Any running spin is cancelled first so rotate tweens never stack on the spinner.
            LeanTween.cancel(_activeSpinner.gameObject);
            if (_isActive) {
                // One full turn every 0.75 seconds; a repeat count of -1 loops until the tween is
                // cancelled.
                LeanTween.rotate((RectTransform) _activeSpinner.transform, 360f, 0.75f).setRepeat(-1);
                ActivateOverlay();
                _activeSpinner.gameObject.SetActive(true);
            }
            else {
                LeanTween.cancel(_activeSpinner.gameObject);
                DeactivateOverlay();
                _activeSpinner.gameObject.SetActive(false);
            }
        }

        protected virtual void ActivateOverlay() {
            _activeOverlay.gameObject.SetActive(true);
        }

        protected virtual void DeactivateOverlay() {
            _activeOverlay.gameObject.SetActive(false);
        }

        protected virtual void UpdatePortraitAppearance() {
            // The portrait is chosen from the character id together with that character's variants
            // in the game state.
            _portrait.sprite = AppManager.Instance.GetCirclePortrait(_characterId, Session.Instance.GameState.GetCharacterVariants(_characterId));
        }

        //-- Event Handlers -----

        public void OnClick() {
            OverlayManager.Instance.ShowCharacterDetailDialog(_characterId);
        }

        //-- Public Methods -----

        public virtual void AssignCharacter(int playerIdx, int characterIdx) {
            GameState gameState = Session.Instance.GameState;
            _playerIdx = playerIdx;
            _characterIdx = characterIdx;
            Player player = gameState.Players[playerIdx];
            Character character = player.Characters[characterIdx];
            _characterId = character.Id;
            UpdatePortraitAppearance();
        }        

        public static HeroButton FindAllyButton(int playerIdx, int characterIdx) {
            GameState gameState = Session.Instance.GameState;
            AllyBar allyBar = Table.Instance.AllyBar;
            // In two-player games the ally bar's DoubleHeroButtons are matched by player alone and
            // characterIdx is ignored; otherwise both indexes must match. Returns null when
            // nothing matches.
            if (gameState.NumberOfPlayers == 2) {
                for (int i = 0; i < allyBar.DoubleHeroButtons.Length; i++) {
                    if (allyBar.DoubleHeroButtons[i].PlayerIdx == playerIdx) {
                        return allyBar.DoubleHeroButtons[i];
                    }
                }
            } else {
                foreach (HeroButton button in allyBar.HeroButtons) {
                    if (button.PlayerIdx == playerIdx && button.CharacterIdx == characterIdx) {
                        return button;
                    }
                }
            }
            return null;
        }

    }
}
