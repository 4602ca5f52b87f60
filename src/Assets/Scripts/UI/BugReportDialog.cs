/*
 * Collects bug report text and a contact field and passes both to BugReporter. The submit button
 * stays disabled until the report reaches 30 characters. While the dialog is enabled, the back
 * button cancels it. OnClose receives true after a submission and false after a cancel, and then
 * the dialog deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.GameDebug;
using System;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class BugReportDialog : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _bugReportInputField;

        [SerializeField]
        private TMP_InputField _bugReportContactAddress;

        [SerializeField]
        private Button _bugReportSubmitButton;

        public Action<bool> OnClose;

        private bool _suppressEvents;
        private bool _isGameInProgress;

        private void Awake()
        {

        }

        private void OnEnable()
        {
            AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        private void OnDisable()
        {
            AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
        }

        private void Start()
        {
            // The text is reset with events muted so the change handler does not run during setup;
            // the button is disabled directly.
            _suppressEvents = true;
            _bugReportInputField.text = string.Empty;
            _bugReportSubmitButton.interactable = false;
            _suppressEvents = false;
        }

        private void BackButtonHandler()
        {
            OnCancelBugReport();
        }

        public void OnBugReportTextChanged()
        {
            if(_suppressEvents) { return; }

            // A report of 29 characters keeps submit disabled, and one of 30 enables it.
            _bugReportSubmitButton.interactable = _bugReportInputField.text.Length >= 30;
        }

        public void OnConfirmBugReport()
        {
            string contactInfo = _bugReportContactAddress.text;

            BugReporter.Instance.TransmitReport(_bugReportInputField.text, contactInfo);
            if (OnClose != null) { OnClose(true); }
            // Deactivating the dialog also runs OnDisable, which removes the back-button handler.
            gameObject.SetActive(false);
        }

        public void OnCancelBugReport()
        {
            if (OnClose != null) { OnClose(false); }
            gameObject.SetActive(false);
        }
	}
}
