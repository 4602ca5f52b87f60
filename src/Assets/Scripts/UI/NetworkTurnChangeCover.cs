/*
 * Shows a cover with the portrait and localized name of the character in CharacterId. It fades the
 * cover in, holds it, then fades it out when the hold ends or on the first input AnyInputCatcher
 * reports. OnEnable fills the widgets, registers Dismiss and starts FadeInAndHold. Dismiss
 * unregisters, starts the fade-out that deactivates the object, and raises OnDismiss.
 */
using System;
using System.Collections;
using MIMELIO.Core;
using MIMELIO.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class NetworkTurnChangeCover : MonoBehaviour
    {
        /// <summary>
        /// OnEnable reads this, so it must be set before the object is activated.
        /// </summary>
        public CharacterId CharacterId { get; set; } 

        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private TextMeshProUGUI _label;

        [SerializeField]
        private float _fadeTime = 0.25f;

        [SerializeField]
        private float _holdTime = 2.0f;

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// True while Dismiss is registered with AnyInputCatcher, so OnDisable unregisters only
        /// when it still needs to.
        /// </summary>
        private bool _listening;

        public Action OnDismiss { get; set; }

        private void OnEnable() {
            var appManager = AppManager.Instance;

            _label.text = LocalizationManager.GetString(
                StringDomain.CharDeck,
                StaticData.CharacterDecks[(int) CharacterId].StringKey + "-Name"
            );

            _portrait.sprite = appManager.GetSquarePortrait(CharacterId, Session.Instance.GameState.GetCharacterVariants(CharacterId));
            var inputCatcher = AnyInputCatcher.Instance;
            inputCatcher.RegisterListener(Dismiss);
            _listening = true;

            StartCoroutine(FadeInAndHold());
        }

        private IEnumerator FadeInAndHold() {
            // Dismiss uses this cached CanvasGroup, so the object must carry one.
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;

            // Stops any fade still running on this object, such as an unfinished fade-out, before
            // fading in.
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(_canvasGroup, 1f, _fadeTime);

            // With the default values the cover closes itself 0.25 + 2.0 = 2.25 seconds after
            // being enabled.
            yield return new WaitForSeconds(_fadeTime + _holdTime);

            Dismiss();
        }

        private void OnDisable() {
            if (_listening) {
                var inputCatcher = AnyInputCatcher.Instance;
                inputCatcher.UnregisterListener(Dismiss);
                _listening = false;
            }
        }

        private void Dismiss() {
            var inputCatcher = AnyInputCatcher.Instance;
            inputCatcher.UnregisterListener(Dismiss);
            _listening = false;

            LeanTween.cancel(gameObject);
            // Deactivation runs OnDisable, which skips unregistering because _listening is already
            // false.
            LeanTween.alphaCanvas(_canvasGroup, 0f, _fadeTime)
                .setOnComplete(() => gameObject.SetActive(false));

            // Raised at once, before the fade-out finishes.
            if (OnDismiss != null)
                OnDismiss();
        }
    }
}
