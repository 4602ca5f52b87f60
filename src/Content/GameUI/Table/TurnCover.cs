/*
 * A cover shown at the start of a turn that displays the character's localized name and square
 * portrait. When enabled it fills these from CharacterId, fades in, and registers with
 * AnyInputCatcher. The first input dismisses it: it stops listening, fades out, deactivates itself
 * once the fade finishes, and calls OnDismiss without waiting for the fade.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.Events;
using MIMELIO.UI;

namespace MIMELIO.UI
{
    // =============================================================================================
    public class TurnCover : MonoBehaviour
    {
        [SerializeField]
        private Image               _portrait;
        [SerializeField]
        private TextMeshProUGUI     _label;

        private CanvasGroup         _canvasGroup;
        /// <summary>
        /// Tracks registration with AnyInputCatcher so OnDisable unregisters only if Dismiss has
        /// not already done so.
        /// </summary>
        private bool                _listening;

        public Action               OnDismiss { get; set; }

        [SerializeField]
        private float               _fadeTime = 0.25f;

        /// <summary>
        /// Read in OnEnable, so it must be set before the object is activated.
        /// </summary>
        public CharacterId          CharacterId { get; set; }


        private void OnEnable()
        {
            AppManager  app         = AppManager.Instance;
            Session     session     = Session.Instance;
            int         playerIdx   = session.CurrentLocalPlayerIdx;
            int         charIdx     = session.CurrentLocalCharacterIdx;

            // The string key is the deck's StringKey plus "-Name", looked up in the CharDeck
            // domain.
            _label.text     = LocalizationManager.GetString( StringDomain.CharDeck, StaticData.CharacterDecks[ (int)CharacterId ].StringKey + "-Name" );
            _portrait.sprite= app.GetSquarePortrait( CharacterId, session.GameState.GetCharacterVariants( CharacterId ) );

            var inputCatcher = AnyInputCatcher.Instance;
            inputCatcher.RegisterListener(Dismiss);
            _listening = true;

            _canvasGroup                    = GetComponent<CanvasGroup>();
            _canvasGroup.alpha              = 0;

            // Cancels any fade-out still running from an earlier dismissal, which would otherwise
            // deactivate the cover again.
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(_canvasGroup, 1.0f, _fadeTime);
        }

        private void OnDisable()
        {
            if (_listening)
            {
                var inputCatcher = AnyInputCatcher.Instance;
                inputCatcher.UnregisterListener(Dismiss);
                _listening = false;
            }
        }

        private void Dismiss()
        {
            var inputCatcher = AnyInputCatcher.Instance;
            inputCatcher.UnregisterListener(Dismiss);
            _listening = false;

            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(_canvasGroup, 0, _fadeTime).setOnComplete(() =>
            {
                gameObject.SetActive(false);
            });

            // Runs right away, while the fade-out has only just started.
            if (OnDismiss != null)
                OnDismiss();
        }
    }
} // MIMELIO
