/*
 * Options overlay that switches between section panels, each an IOptionsSection, using a row of
 * toggles. Init picks which sections are offered in a game or in the menus and shows the first
 * active one; InitForSection shows a single section with no toggles. While enabled,
 * BackButtonHandler is registered with AppManager and checks the resign dialog, then the visible
 * sections, then closes. Closing hides visible sections, saves options and deactivates the object.
 */
using System;
using MIMELIO.Core;
using MIMELIO.Net.Payload;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI
{
    public class OptionsOverlay : MonoBehaviour
    {
        /// <summary>
        /// Settings for one section: its enum id, its content panel, its tab toggle, and whether it
        /// may be shown.
        /// </summary>
        [Serializable]
        public class SectionDef
        {
            public OptionsSection SectionId;
            public IOptionsSection SectionContent;
            public Toggle Toggle;
            /// <summary>
            /// OnSectionToggle shows the content only when this is true, and Init shows the first
            /// section that has it set.
            /// </summary>
            public bool Active;
        }

        /// <summary>
        /// These values index _sections, so the array in the scene must follow this order;
        /// NumSections is the count, 6.
        /// </summary>
        public enum OptionsSection
        {
            Graphics = 0,
            Sound,
            Network,
            Other,
            GameServices,
            GameLog,
            NumSections
        }

        [SerializeField]
        private RectTransform _transparentCover;
        
        [SerializeField]
        private RectTransform _opaqueCover;
        
        [Header("Sections")]
        [SerializeField]
        private SectionDef[] _sections;

        [Header("Version Fields")]
        [SerializeField]
        [Space(10)]
        private GameObject _versionArea;
        
        [SerializeField]
        private TextMeshProUGUI _versionNumber;
        
        [SerializeField]
        private TextMeshProUGUI _buildNumber;

        [SerializeField]
        [Space(10)]
        [Header("Confirmation dialogs")]
        private Button _resignGameButton;

        [SerializeField]
        private RectTransform _confirmResignDialog;

        [SerializeField]
        private Button _reportBugButton;

        [SerializeField]
        private BugReportDialog _bugReportConfirmationDialog;

        /// <summary>
        /// Set at the end of Start so that on the first enable OnEnable does not run Setup before
        /// Start does.
        /// </summary>
        private bool _started;

        private bool _isGameInProgress;

        /// <summary>
        /// Init later sets this toggle again based on Social.Active.
        /// </summary>
        private void Awake() {
            _sections[(int)OptionsSection.GameServices].Toggle.gameObject.SetActive(true);
        }

        /// <summary>
        /// The first enable comes before Start, which calls Setup itself. Later enables call it
        /// here to close the dialogs and re-register the back handler that OnDisable removed.
        /// </summary>
        private void OnEnable() {
            if (_started) Setup();
        }

        private void OnDisable() {
            var appManager = AppManager.Instance;
            appManager.RemoveBackButtonHandler(BackButtonHandler);
        }

        /// <summary>
        /// Begins each opening with both dialogs closed and BackButtonHandler registered with
        /// AppManager.
        /// </summary>
        private void Setup() {
            _confirmResignDialog.gameObject.SetActive(false);

            _bugReportConfirmationDialog.gameObject.SetActive(false);

            var appManager = AppManager.Instance;
            appManager.AddBackButtonHandler(BackButtonHandler);
        }

        private void Start() {
            _versionNumber.text = Application.version;

            Setup();

            // Graphics is the section shown on the first start.
            _sections[(int) OptionsSection.Graphics].Toggle.isOn = true;
            _sections[(int)OptionsSection.Graphics].Toggle.Select();
            _sections[(int) OptionsSection.Graphics].SectionContent.Setup(_isGameInProgress);
            _sections[(int) OptionsSection.Graphics].SectionContent.gameObject.SetActive(true);
            _sections[(int) OptionsSection.Graphics].SectionContent.Show();

            _started = true;
        }

        /// <summary>
        /// In both modes it offers Graphics, Other and Game Services. In a game it adds Game Log, a
        /// resign button (except in tutorials) and a bug report button over a transparent cover.
        /// Outside a game it adds Network over an opaque cover. The Sound entry is not touched
        /// here.
        /// </summary>
        public void Init(bool isGameInProgress) {
            _isGameInProgress = isGameInProgress;

            if (isGameInProgress) {
                _sections[(int) OptionsSection.Graphics].Active = true;
                _sections[(int) OptionsSection.Graphics].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.Other].Active = true;
                _sections[(int)OptionsSection.Other].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.Network].Active = false;
                _sections[(int)OptionsSection.Network].Toggle.gameObject.SetActive(false);
                _sections[(int)OptionsSection.Network].SectionContent.gameObject.SetActive(false);
                _sections[(int)OptionsSection.GameServices].Active = true;
                _sections[(int)OptionsSection.GameServices].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.GameLog].Active = true;
                _sections[(int)OptionsSection.GameLog].Toggle.gameObject.SetActive(true);
                _resignGameButton.gameObject.SetActive(!Session.Instance.GameState.IsTutorial);
                _reportBugButton.gameObject.SetActive(true);
                _transparentCover.gameObject.SetActive(true);
                _opaqueCover.gameObject.SetActive(false);
            }
            else {
                _sections[(int)OptionsSection.Graphics].Active = true;
                _sections[(int)OptionsSection.Graphics].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.Other].Active = true;
                _sections[(int)OptionsSection.Other].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.Network].Active = true;
                _sections[(int)OptionsSection.Network].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.GameServices].Active = true;
                _sections[(int)OptionsSection.GameServices].Toggle.gameObject.SetActive(true);
                _sections[(int)OptionsSection.GameLog].Active = false;
                _sections[(int)OptionsSection.GameLog].Toggle.gameObject.SetActive(false);
                _sections[(int)OptionsSection.GameLog].SectionContent.gameObject.SetActive(false);
                _resignGameButton.gameObject.SetActive(false);
                _reportBugButton.gameObject.SetActive(false);
                _transparentCover.gameObject.SetActive(false);
                _opaqueCover.gameObject.SetActive(true);
            }

            // Overrides the earlier settings: the Game Services toggle shows only when a social
            // platform is active.
            _sections[(int)OptionsSection.GameServices].Toggle.gameObject.SetActive(Social.Active != null);

            _sections[(int)OptionsSection.Graphics].Toggle.isOn = true;
            _sections[(int)OptionsSection.Graphics].Toggle.Select();

            // Starts at 1, leaving index 0, Graphics, to the loop below.
            for (var i = 1; i < _sections.Length; ++i) {
                _sections[i].SectionContent.gameObject.SetActive(false);
            }

            // Shows only the first active section; Graphics is active in both branches, so it is
            // the one shown.
            for (var i = 0; i < _sections.Length; i++) {
                if (_sections[i].Active) {
                    _sections[i].SectionContent.Setup(_isGameInProgress);
                    _sections[i].SectionContent.gameObject.SetActive(true);
                    _sections[i].SectionContent.Show();
                    break;
                }
            }

            _versionArea.SetActive(true);
        }

        /// <summary>
        /// Shows only visibleSection, with every toggle hidden so the user cannot switch, over the
        /// chosen cover. Each section is set up as outside a game, and sections that were visible
        /// get Hide before being deactivated. The loop runs NumSections times, so _sections needs
        /// at least 6 entries.
        /// </summary>
        public void InitForSection(OptionsSection visibleSection, bool opaque) {
            _isGameInProgress = false;
            for (var i = 0; i < (int)OptionsSection.NumSections; ++i) {
                var sectionActive = i == (int)visibleSection;

                _sections[i].Active = sectionActive;

                if (sectionActive) {
                    _sections[i].SectionContent.Setup(_isGameInProgress);
                }
                else if (_sections[i].SectionContent.gameObject.activeSelf) {
                    _sections[i].SectionContent.Hide();
                }

                _sections[i].SectionContent.gameObject.SetActive(sectionActive);

                if (sectionActive) {
                    _sections[i].SectionContent.Show();
                }

                _sections[i].Toggle.gameObject.SetActive(false);
            }

            _resignGameButton.gameObject.SetActive(false);
            _reportBugButton.gameObject.SetActive(false);
            _transparentCover.gameObject.SetActive(!opaque);
            _opaqueCover.gameObject.SetActive(opaque);
            _versionArea.SetActive(false);
        }

        /// <summary>
        /// The open resign confirmation takes the back press first. Otherwise the first visible
        /// section that returns true ends the search, and if none does, the overlay closes.
        /// </summary>
        private void BackButtonHandler() {
            if (_confirmResignDialog.gameObject.activeSelf) {
                OnCancelResignGame();
            }
            else {
                var handled = false;
                for (int i = 0; i < _sections.Length; i++) {
                    if (_sections[i].SectionContent.gameObject.activeSelf) {
                        handled |= _sections[i].SectionContent.HandleBackButton();
                    }
                    if (handled) break;
                }
                if (!handled) {
                    OnCloseButton();
                }
            }
        }

        /// <summary>
        /// Deactivating the object runs OnDisable, which removes the back handler.
        /// </summary>
        public void OnCloseButton() {
            for (int i = 0; i < _sections.Length; i++) {
                if (_sections[i].SectionContent.gameObject.activeSelf)
                    _sections[i].SectionContent.Hide();
            }

            AppManager.Instance.SaveOptions();

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Called for changes both on and off; a toggle turned on for an inactive section still
        /// leaves its content hidden.
        /// </summary>
        public void OnSectionToggle(int section) {
            var sectionDef = _sections[section];

            if (sectionDef.Toggle.isOn && sectionDef.Active) {
                sectionDef.SectionContent.Setup(_isGameInProgress);
                sectionDef.SectionContent.gameObject.SetActive(true);
                sectionDef.SectionContent.Show();
            } else {
                if (sectionDef.SectionContent.gameObject.activeSelf) {
                    sectionDef.SectionContent.Hide();
                }

                sectionDef.SectionContent.gameObject.SetActive(false);
            }
        }

        public void OnResignGame() {
            _confirmResignDialog.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the overlay directly rather than through OnCloseButton.
        /// </summary>
        public void OnConfirmResignGame() {
            Session.Instance.Bridge.BroadcastMessage(new PlayerResigned());

            _confirmResignDialog.gameObject.SetActive(false);

            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Defeat);

            gameObject.SetActive(false);
        }

        public void OnCancelResignGame() {
            _confirmResignDialog.gameObject.SetActive(false);
        }

        /// <summary>
        /// The guard prevents a second subscription to OnClose while the dialog is already open.
        /// </summary>
        public void OnReportBug() {
            if (_bugReportConfirmationDialog.gameObject.activeSelf)
                return;

            _bugReportConfirmationDialog.gameObject.SetActive(true);
            _bugReportConfirmationDialog.OnClose += OnCloseBugReport;
        }

        /// <summary>
        /// Removes the subscription made in OnReportBug; submitted is not used.
        /// </summary>
        public void OnCloseBugReport(bool submitted) {
            _bugReportConfirmationDialog.OnClose -= OnCloseBugReport;
        }
    }
}
