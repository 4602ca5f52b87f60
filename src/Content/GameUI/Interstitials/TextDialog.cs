/*
 * A modal overlay with a title, a body and up to three buttons. Initialize fills in the texts,
 * hides each button whose label is null and stores one callback per visible button. When a button
 * is pressed, its handler runs the stored callback, if there is one, and then calls the inherited
 * Cleanup, so every button press ends the dialog.
 */
using MIMELIO;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using MIMELIO.UI;

namespace MIMELIO.UI
{
    // =============================================================================================
    public class TextDialog : Overlay
    {
        [SerializeField]
        TextMeshProUGUI             _title;

        [SerializeField]
        TextMeshProUGUI             _body;

        [SerializeField]
        Button                      _button0;
        [SerializeField]
        TextMeshProUGUI             _button0Text;

        [SerializeField]
        Button                      _button1;
        [SerializeField]
        TextMeshProUGUI             _button1Text;

        [SerializeField]
        Button                      _button2;
        [SerializeField]
        TextMeshProUGUI             _button2Text;

        [SerializeField]
        Toggle                      _disableDialogToggle;

        [SerializeField]
        GameObject                  _disableDialogSection;

        /// <summary>
        /// Callbacks set by Initialize, one per button. A null callback is allowed: that button
        /// then only calls Cleanup.
        /// </summary>
        Action                      _button0Callback;
        Action                      _button1Callback;
        Action                      _button2Callback;

        /// <summary>
        /// Visibility depends only on the label string, not the callback: a non-null label with a
        /// null callback gives a button that just closes. For example, Initialize("Title", "Body",
        /// "OK") shows only button 0, and pressing it runs no callback before Cleanup.
        /// </summary>
        public void Initialize(string title
                             , string body
                             , string button0
                             , Action button0Callback            = null
                             , string button1                    = null
                             , Action button1Callback            = null
                             , string button2                    = null
                             , Action button2Callback            = null
                             , bool   showOptOut                 = false
                             , Action<bool> optOutChanged        = null )
        {
            _title.text = title;
            _body.text  = body;

            // An empty string still counts as a label here and keeps the button visible; only null
            // hides it.
            if (button0 != null)
            {
                _button0Text.text = button0;
                _button0Callback  = button0Callback;
            }
            else
            {
                _button0.gameObject.SetActive(false);
            }

            if (button1 != null)
            {
                _button1Text.text = button1;
                _button1Callback  = button1Callback;
            }
            else
            {
                _button1.gameObject.SetActive(false);
            }

            if (button2 != null)
            {
                _button2Text.text = button2;
                _button2Callback  = button2Callback;
            }
            else
            {
                _button2.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The callback runs before Cleanup, so the callback executes while the dialog has not yet
        /// run its Cleanup.
        /// </summary>
        public void OnButton0()
        {
            if (_button0Callback != null)
            {
                _button0Callback();
            }

            Cleanup();
        }

        public void OnButton1()
        {
            if (_button1Callback != null)
            {
                _button1Callback();
            }

            Cleanup();
        }

        public void OnButton2()
        {
            if (_button2Callback != null)
            {
                _button2Callback();
            }

            Cleanup();
        }
    }
} // MIMELIO
