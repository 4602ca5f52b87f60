using System.Collections;
using System.Collections.Generic;
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MIMELIO.Core
{
    /// <summary>
    /// Owns the active screen scene. Each screen is loaded additively, and swaps are covered with a
    /// fade.
    /// </summary>
    public sealed class ScreenWrangler : MonoBehaviour
    {
        /// <summary>
        /// Yield on this to wait until the current screen transition ends.
        /// </summary>
        public class Transitioning : CustomYieldInstruction
        {
            public override bool keepWaiting
            {
                get
                {
                    bool temp = true;
                    return (ScreenWrangler.Instance.TransitioningScreen == temp);
                }
            }
        }

        // -------------------------------------------------------------------------
        #region Singleton implementation

        public static ScreenWrangler Instance { get; private set; }

        #endregion

        // -------------------------------------------------------------------------
        #region Serialized fields

        [SerializeField] private float _fadeInDuration = 1.0f;
        [SerializeField] private float _fadeOutDuration = 1.0f;

        [SerializeField] private GameScreen.Id _startScene = GameScreen.Id.StartMenu;
        [SerializeField] private Graphic _fader;

        #endregion

        // -------------------------------------------------------------------------
        #region Instance data

        private GameScreen.Id _activeScreen;
        private bool _transitioningScreen;

        #endregion

        // -------------------------------------------------------------------------
        #region Properties

        public GameScreen.Id ActiveScreen { get { return _activeScreen; } }
        public bool TransitioningScreen { get { return _transitioningScreen; } }

        #endregion

        // -------------------------------------------------------------------------
        #region Internal logic

        void Awake()
        {
            Instance = this;

            // This is persistent and created in Core, so we have to put in our initial spot if someone starts the game from a different point
            string activeSceneName = SceneManager.GetActiveScene().name;
            // When starting from Core, load the configured start screen. Otherwise a screen scene
            // is already active and is adopted as the current screen.
            if (activeSceneName == GameModule.GetName(GameModule.Id.Core))
            {
                _activeScreen = _startScene;

                SceneManager.LoadScene(GameScreen.GetName(_startScene), LoadSceneMode.Additive);
                
            }
            else
            {
                _activeScreen = GameScreen.GetId(activeSceneName);
            }
        }

        private IEnumerator RunScreenTransition(GameScreen.Id screen)
        {
            // Set first so FadeToScreen ignores requests until the new screen has loaded.
            _transitioningScreen = true;


            string newSceneName = GameScreen.GetName(screen);
            // With no active screen, there is nothing to fade out or unload.
            if(_activeScreen != GameScreen.Id.None)
            {
                _fader.gameObject.SetActive(true);
                _fader.CrossFadeAlpha(0.0f, 0.0f, true); // clear alpha leftovers
                _fader.CrossFadeAlpha(1.0f, _fadeOutDuration, true); // fade to black
                yield return new WaitForSeconds(_fadeOutDuration); // wait for fade to finish
                var unloadOp = SceneManager.UnloadSceneAsync(GameScreen.GetName(_activeScreen)); // unload last screen async
                yield return unloadOp; // wait for unload to finish
                // Unused assets are freed when leaving Victory or Defeat, when entering Play, or
                // when leaving Play for anything other than Victory or Defeat. Going from Play to
                // a result screen keeps them.
                if (_activeScreen == GameScreen.Id.Victory || _activeScreen == GameScreen.Id.Defeat || screen == GameScreen.Id.Play ||(_activeScreen == GameScreen.Id.Play && (screen != GameScreen.Id.Victory && screen != GameScreen.Id.Defeat)))
                {
                    Resources.UnloadUnusedAssets();
                }

            }

            var loadOp = SceneManager.LoadSceneAsync(newSceneName, LoadSceneMode.Additive); // load next screen
            loadOp.allowSceneActivation = true;
            yield return loadOp; // wait for load to finish

            _activeScreen = screen;

            _fader.gameObject.SetActive(true);
            _fader.CrossFadeAlpha(1.0f, 0.0f, true); // set to black
            _fader.CrossFadeAlpha(0.0f, _fadeInDuration, true); // fade from black

            // Cleared before the fade-in ends, so new transitions are accepted while the fade-in
            // is still running.
            _transitioningScreen = false;

            yield return new WaitForSeconds(_fadeInDuration); // wait for fade to finish

            _fader.gameObject.SetActive(false);
        }

        private IEnumerator RunReload()
        {
            // The same screen is unloaded and loaded again, and _activeScreen stays unchanged.
            string screenName = GameScreen.GetName(_activeScreen);

            _transitioningScreen = true;

            _fader.gameObject.SetActive(true);
            _fader.CrossFadeAlpha(0.0f, 0.0f, true); // clear alpha leftovers
            _fader.CrossFadeAlpha(1.0f, _fadeOutDuration, true); // fade to black
            yield return new WaitForSeconds(_fadeOutDuration); // wait for fade to finish

            var unloadOp = SceneManager.UnloadSceneAsync(GameScreen.GetName(_activeScreen)); // unload last screen async
            yield return unloadOp; // wait for unload to finish

            var loadOp = SceneManager.LoadSceneAsync(screenName, LoadSceneMode.Additive); // load next screen async
            yield return loadOp; // wait for load to finish

            // The fader is still black from the fade-out, so only the fade-in is started.
            _fader.gameObject.SetActive(true);
            _fader.CrossFadeAlpha(0.0f, _fadeInDuration, true); // fade from black

            _transitioningScreen = false;

            yield return new WaitForSeconds(_fadeInDuration); // wait for fade to finish

            _fader.gameObject.SetActive(false);
        }

        private IEnumerator RunUnload()
        {
            _transitioningScreen = true;
            _transitioningScreen = true;

            _fader.gameObject.SetActive(true);
            _fader.CrossFadeAlpha(0.0f, 0.0f, true); // clear alpha leftovers
            _fader.CrossFadeAlpha(1.0f, _fadeOutDuration, true); // fade to black
            yield return new WaitForSeconds(_fadeOutDuration); // wait for fade to finish

            var unloadOp = SceneManager.UnloadSceneAsync(GameScreen.GetName(_activeScreen)); // unload last screen async
            yield return unloadOp; // wait for unload to finish

            // After this, the next FadeToScreen skips the fade-out and unload.
            _activeScreen = GameScreen.Id.None;
            _transitioningScreen = false;
        }

        public void FadeToScreen(GameScreen.Id screen)
        {
            if (_transitioningScreen) return;

            // Started by name, which lets StopCoroutine with the same name stop it.
            StartCoroutine("RunScreenTransition", screen);
        }

        public void ReloadScreen()
        {
            // Unlike FadeToScreen, this starts even while a transition is running.
            StartCoroutine("RunReload");
        }

        public void UnloadScreen()
        {
            StartCoroutine(RunUnload());
        }

        #endregion
    }
}
