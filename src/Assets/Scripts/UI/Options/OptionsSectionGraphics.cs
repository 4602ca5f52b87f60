/*
 * Graphics options section that binds the animation speed slider and the detailed-card and
 * feature-card toggles to AppManager options, and drives the screen resolution controls. The
 * resolution handlers compare the controls against the last applied mode and size, and enable the
 * apply button only when something differs. Applying calls ScreenSizeHelper and records the new
 * state. _suppressEvents lets code change controls without the handlers that check it writing
 * options back.
 */
using MIMELIO.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class OptionsSectionGraphics : IOptionsSection
    {
        [SerializeField]
        private Slider _animationSpeedSlider;
        
        [SerializeField]
        private RectTransform _fullscreenOption;
        
        [SerializeField]
        private Toggle _fullscreenToggle;
        
        [SerializeField]
        private TMP_Dropdown _fullscreenResolutionDropdown;
        
        [SerializeField]
        private Slider _windowedResolutionSlider;
        
        [SerializeField]
        private Button _applyScreenResolutionButton;
        
        [SerializeField]
        private RectTransform _detailCardsOption;
        
        [SerializeField]
        private Toggle _detailCardsToggle;

        [SerializeField]
        private RectTransform _featureCardsOption;

        [SerializeField]
        private Toggle _featureCardsToggle;

        /// <summary>
        /// Indexed by the windowed slider's integer value, so the slider's range must stay within 0
        /// to 3.
        /// </summary>
        private float[] _windowedResolutionScales = new[] { 0.5f, 0.75f, 0.8f, 0.95f };

        /// <summary>
        /// These three fields hold the last applied screen state, which the controls are compared
        /// against.
        /// </summary>
        private bool _isFullscreen;
        private Resolution _fullscreenResolution;
        private int _windowedResolutionIndex;

        private bool _isGameInProgress;

        private bool _suppressEvents;

        public override void Setup(bool isGameInProgress) {
            _isGameInProgress = isGameInProgress;
            _fullscreenOption.gameObject.SetActive(false);
            _detailCardsToggle.isOn = AppManager.Instance.Options.AlwaysUseDetailedCards;
            _featureCardsToggle.isOn = AppManager.Instance.Options.ShowFeatureCardsOnTable;
            // Detailed cards can only be changed outside a game.
            _detailCardsToggle.interactable = !_isGameInProgress;
        }

        public override void Show() {
            // The slider is inverted: an animation scale of 0.5 shows as 1.5, and moving the
            // slider to 1.5 writes 0.5 back.
            _animationSpeedSlider.value = 2.0f - AppManager.Instance.AnimationScale;

            // The fullscreen controls stay hidden whenever the section is shown.
            _fullscreenOption.gameObject.SetActive(false);
        }

        public override void Hide() {
        }

        public override bool HandleBackButton() {
            return false;
        }

        #region UI delegates

        public void OnAnimationSpeedSliderChange(float value) {
            if (_suppressEvents) return;

            AppManager.Instance.Options.AnimationScale = 2.0f - value;
        }

        public void OnDetailCardsChange(bool value) {
            if (_suppressEvents) return;

            AppManager.Instance.Options.AlwaysUseDetailedCards = value;
        }

        public void OnShowFeatureCardsChange(bool value) {
            if (_suppressEvents) return;

            AppManager.Instance.Options.ShowFeatureCardsOnTable = value;
        }

        /// <summary>
        /// Enables apply when the fullscreen toggle differs from the applied mode, or when the size
        /// chosen for the current mode differs from the applied one. In fullscreen that means the
        /// dropdown's width or height against _fullscreenResolution; in windowed mode it means the
        /// slider index against _windowedResolutionIndex. For example, with the toggle off, the
        /// applied index at 1 and the slider at 2, apply becomes interactable.
        /// </summary>
        private void UpdateApplyResolutionButton() {
            var shouldEnable = _fullscreenToggle.isOn != _isFullscreen;
            if (_fullscreenToggle.isOn) {
                // Every dropdown entry must be a ResolutionOptionData, or this cast throws.
                var resolution = ((ResolutionOptionData)_fullscreenResolutionDropdown.options[_fullscreenResolutionDropdown.value]).resolution;
                shouldEnable |= resolution.width != _fullscreenResolution.width ||
                                resolution.height != _fullscreenResolution.height;
            }
            else {
                shouldEnable |= _windowedResolutionIndex != (int) _windowedResolutionSlider.value;
            }
            _applyScreenResolutionButton.interactable = shouldEnable;
        }

        public void OnFullscreenToggled() {
            _fullscreenResolutionDropdown.interactable = _fullscreenToggle.isOn;
            _windowedResolutionSlider.interactable = !_fullscreenToggle.isOn;

            UpdateApplyResolutionButton();
        }

        /// <summary>
        /// Records a mode change and mirrors it on the controls while _suppressEvents is set, so
        /// handlers that check the flag ignore the resulting toggle change.
        /// </summary>
        private void HandleFullscreenToggled(bool isFullscreen) {
            if (_isFullscreen == isFullscreen) {
                return;
            }

            _suppressEvents = true;

            _isFullscreen = isFullscreen;
            _fullscreenToggle.isOn = isFullscreen;
            _fullscreenResolutionDropdown.interactable = isFullscreen;
            _windowedResolutionSlider.interactable = !isFullscreen;

            _suppressEvents = false;

            UpdateApplyResolutionButton();
        }

        public void OnFullscreenResolutionChanged() {
            _applyScreenResolutionButton.interactable = _fullscreenToggle.isOn != _isFullscreen;

            UpdateApplyResolutionButton();
        }

        public void OnWindowedResolutionChanged() {
            UpdateApplyResolutionButton();
        }

        public void OnApplyFullscreenResolution() {
            if (_fullscreenToggle.isOn) {
                var resolution = ((ResolutionOptionData) _fullscreenResolutionDropdown.options[_fullscreenResolutionDropdown.value]).resolution;
                _fullscreenResolution = resolution;
                ScreenSizeHelper.Instance.SetFullscreen(true, resolution);
            }
            else {
                _windowedResolutionIndex = (int) _windowedResolutionSlider.value;
                // Scales the current screen size and keeps its refresh rate: 1920 x 1080 at index
                // 1 (0.75) gives 1440 x 810, with fractions truncated by the int cast.
                var scale = _windowedResolutionScales[_windowedResolutionIndex];

                var resolution = new Resolution {
                    width = (int) (Screen.currentResolution.width * scale),
                    height = (int) (Screen.currentResolution.height * scale),
                    refreshRate = Screen.currentResolution.refreshRate
                };

                ScreenSizeHelper.Instance.SetFullscreen(false, resolution);
            }

            // This becomes the new applied state, so the apply button stays off until a control
            // changes again.
            _isFullscreen = _fullscreenToggle.isOn;
            _applyScreenResolutionButton.interactable = false;
        }
        #endregion

        /// <summary>
        /// Dropdown entry that carries the Resolution it stands for, with a label such as "1920 x
        /// 1080".
        /// </summary>
        public class ResolutionOptionData : TMP_Dropdown.OptionData
        {
            public Resolution resolution;

            public ResolutionOptionData(Resolution res)
                : base(string.Format("{0} x {1}", res.width, res.height)) {
                resolution = res;
            }
        }
    }
}
