/*
 * Shows a tutorial message in a box placed at a socket and capped to the socket's size, with an
 * optional continue button and a BoxHighlight frame. The frame is pointed at the box one frame
 * after the box has been activated and positioned.
 */
using MIMELIO.Core;
using MIMELIO.UI;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace MIMELIO.TutorialScreen
{
    public class TutorialMessageBox : MonoBehaviour
    {
        [SerializeField]
        BoxHighlight _highlight;

        [SerializeField]
        TextMeshProUGUI _textArea;

        [SerializeField]
        Button _continueButton;

        MultiAxisContentSizeFitter _fitter;

        /// <summary>
        /// Stays false until a message is shown, so Awake hides a box that starts active before
        /// anything has been shown.
        /// </summary>
        bool _show;

        private void Awake()
        {
            if (!_show)
            {
                gameObject.SetActive(false);
            }
        }

        public void ShowKey(string messageKey, RectTransform socket, bool showContinue)
        {
            ShowMessage(MIMELIO.Core.LocalizationManager.GetString(StringDomain.UI, "Tutorial-Step-" + messageKey), socket, showContinue);
        }
        public void ShowMessage(string message, RectTransform socket, bool showContinue)
        {
            if(_fitter == null)
            {
                _fitter = GetComponent<MultiAxisContentSizeFitter>();
            }

            _show = true;

            _textArea.text = message;
            transform.position = socket.position;
            // The socket's sizeDelta caps the fitter's width and height, and the box moves to the
            // socket's position.
            _fitter.maxWidth = socket.sizeDelta.x;
            _fitter.maxHeight = socket.sizeDelta.y;
            _continueButton.gameObject.SetActive(showContinue);

            gameObject.SetActive(true);

            _highlight.ClearAnyTarget();
            _highlight.gameObject.SetActive(true);

            StartCoroutine(UpdateHighlight());
        }

        public void Hide()
        {
            _show = false;

            _highlight.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Aims the highlight at the box one frame after ShowMessage has activated it.
        /// </summary>
        IEnumerator UpdateHighlight()
        {
            yield return null;
            _highlight.SetTarget(transform, Color.white);
        }
    }
}
