/*
 * Fades to the configured next screen, once, when the sequence reports completion or the user
 * presses any key.
 */
using UnityEngine;

namespace MIMELIO.UI
{
    public class SkippableSequence : MonoBehaviour
    {
        [SerializeField] private GameScreen.Id _nextScreen = default;

        private bool _sceneChangeInitiated = false;

        public GameScreen.Id NextScreen { get { return _nextScreen; } set { _nextScreen = value; } }

        public void OnSequenceComplete()
        {
            // Without this guard, key presses during the fade would request the screen change
            // again.
            if (_sceneChangeInitiated)
                return;
            
            _sceneChangeInitiated = true;
            Core.ScreenWrangler.Instance.FadeToScreen(_nextScreen);
        }

        public void Update()
        {
            if (Input.anyKeyDown)
            {
                OnSequenceComplete();
            }
        }
    }
}
