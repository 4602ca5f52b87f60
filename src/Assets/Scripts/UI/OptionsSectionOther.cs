/*
 * Binds the language and notification options of the options screen to
 * AppManager.Instance.Options. Setup fills the language dropdown once from
 * LocalizationManager.SupportedLanguages. Show copies the stored options into the toggles and
 * locks the language controls during a game. Each handler writes one option straight back;
 * language changes also reset LocalizationManager and re-localize every active LocalizedText. The
 * _suppressEvents flag blocks the handlers while the code itself moves the dropdown.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using TMPro;
    using System.Collections.Generic;
    using UnityEngine.UI;
    using MIMELIO.Core;
    using MIMELIO.Data;

    public class OptionsSectionOther : IOptionsSection
    {
        [Header("Language")]
        [Space]
        [SerializeField]
        private Toggle _autoLanguageToggle;
        [SerializeField]
        private TMP_Dropdown _languagePicker;

        [Header("Notifications")]
        [Space]
        [SerializeField]
        private Toggle _showSetupDialogToggle;
        [SerializeField]
        private Toggle _showLocalActionNotificationToggle;

        [SerializeField]
        private Toggle _confirmActionNotificationToggle;
        [SerializeField]
        private Toggle _confirmDiscardToggle;
        [SerializeField]
        private Toggle _confirmUseStuntToggle;

        /// <summary>
        /// Guards the dropdown fill so that repeated Setup calls do not append the language list
        /// again.
        /// </summary>
        private bool _languageSetup;
        /// <summary>
        /// Kept in the same order as the dropdown entries, so a dropdown index selects the matching
        /// language.
        /// </summary>
        private List<SupportedLanguage> _supportedLanguages;

        private bool _isGameInProgress;
        private bool _suppressEvents;

        public override void Setup( bool isGameInProgress )
        {
            _isGameInProgress = isGameInProgress;

            if( !_languageSetup ) {
                _languageSetup = true;
                _supportedLanguages = LocalizationManager.SupportedLanguages;
                List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
                for( int i = 0; i < _supportedLanguages.Count; i++ ) {
                    TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData() {
                        text = _supportedLanguages[i].DisplayName
                    };
                    options.Add( data );
                }
                _languagePicker.AddOptions( options );
            }
        }

        public override void Show()
        {
            Options opts = AppManager.Instance.Options;

            // LocaleIndex is used as a dropdown index, which lines up because the entries were
            // added in SupportedLanguages order.
            _languagePicker.value = LocalizationManager.LocaleIndex;

            _autoLanguageToggle.isOn = opts.AutodetectLanguage;
            _autoLanguageToggle.interactable = !_isGameInProgress;
            // The language picker is usable only outside a game and only when autodetection is
            // off.
            _languagePicker.interactable = !_isGameInProgress && ( opts.AutodetectLanguage == false );

            _showSetupDialogToggle.isOn = opts.ShowPlanningInstructions;
            _showLocalActionNotificationToggle.isOn = opts.ShowActionNotification;

            _confirmActionNotificationToggle.isOn = opts.ConfirmActionNotifications;
            _confirmDiscardToggle.isOn = opts.ConfirmDiscard;
            _confirmUseStuntToggle.isOn = opts.ConfirmStunt;
        }

        public override void Hide()
        {
        }

        public override bool HandleBackButton()
        {
            return false;
        }

        private void RefreshLocalization()
        {
            // FindObjectsOfType returns only active objects, so texts on inactive objects are not
            // refreshed here.
            LocalizedText[] localizedTexts = FindObjectsOfType<LocalizedText>();
            for( int i = 0; i < localizedTexts.Length; i++ ) {
                localizedTexts[i].Localize();
            }
        }

        public void OnAutoLanguageChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }
            // Setting the picker value below fires OnLanguageChange; the flag stops that handler
            // from writing Options.Locale and resetting localization a second time.
            _suppressEvents = true;

            AppManager.Instance.Options.AutodetectLanguage = value;
            LocalizationManager.Reset();
            // After Reset, LocaleIndex is read again so the picker shows the locale now in effect.
            _languagePicker.value = LocalizationManager.LocaleIndex;
            _languagePicker.interactable = !value;

            _suppressEvents = false;

            // Runs after the flag is cleared; it only re-localizes text components.
            RefreshLocalization();
        }

        public void OnLanguageChange( int selection )
        {
            if( _suppressEvents ) {
                return;
            }

            // The selection indexes _supportedLanguages directly; e.g. choosing the third entry
            // stores the Locale of element 2.
            AppManager.Instance.Options.Locale = _supportedLanguages[selection].Locale;
            LocalizationManager.Reset();
            RefreshLocalization();
        }

        public void OnShowSetupDialogChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.ShowPlanningInstructions = value;
        }

        public void OnShowActionNotificationChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.ShowActionNotification = value;
        }

        public void OnConfirmActionNotificationChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.ConfirmActionNotifications = value;
        }

        public void OnConfirmDiscardChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.ConfirmDiscard = value;
        }

        public void OnConfirmStuntChange( bool value )
        {
            if( _suppressEvents ) {
                return;
            }

            AppManager.Instance.Options.ConfirmStunt = value;
        }
    }
}
