/*
 * Pops a text message in by scaling it from half size to full size, and can hide it again after a
 * delay. _holdWait holds the id of the pending delayed Hide, or -1 when there is none, so a new
 * timed message can cancel the old timer first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI
{
    public class SplashMessage : MonoBehaviour
    {
        private const float AppearTime = 0.2f;

        [SerializeField] private TextMeshProUGUI _text = null;
        readonly Vector3 StartScale = new Vector3(0.5f, 0.5f, 0.5f);

        int _holdWait = -1;

        public void ShowByKey(string messageKey)
        {
            ShowMessage(Core.LocalizationManager.GetString(StringDomain.UI, messageKey));
        }

        public void ShowByKeyForTime(string messageKey, float duration)
        {
            // Cancelling the earlier timer keeps it from hiding this newer message early.
            if (_holdWait != -1)
                LeanTween.cancel(_holdWait);

            ShowByKey(messageKey);

            _holdWait = LeanTween.delayedCall(duration, Hide).id;
        }

        public void ShowMessage(string message)
        {
            RectTransform trans = transform as RectTransform;
            gameObject.SetActive(true);
            _text.text = message;
            trans.localScale = StartScale;

            // Stopping running tweens also drops a pending Hide completion that would otherwise
            // deactivate the object after it is shown.
            LeanTween.cancel(gameObject);
            LeanTween.alpha(trans, 1, AppearTime);
            LeanTween.scale(trans, Vector3.one, AppearTime);
        }

        public void ShowMessageForTime(string message, float duration)
        {
            if (_holdWait != -1)
                LeanTween.cancel(_holdWait);

            ShowMessage(message);

            _holdWait = LeanTween.delayedCall(duration, Hide).id;
        }

        public void Hide()
        {
            RectTransform trans = transform as RectTransform;

            LeanTween.cancel(gameObject);

            LeanTween.alpha(trans, 1, AppearTime);
            // The object is deactivated only when the shrink finishes.
            LeanTween.scale(trans, StartScale, AppearTime).setOnComplete(() => {
                gameObject.SetActive(false);
            });
        }

        public void CancelWait()
        {
            if (_holdWait == -1)
                return;

            // Passing true runs the pending callback now, so the message hides at once instead of
            // waiting.
            LeanTween.cancel(_holdWait, true);
            _holdWait = -1;
        }
    }
}
