/*
 * Drives a scripted tutorial through one scene-wide instance. When the core scene is present, it
 * builds a fixed solitaire session and fades to the play screen. A later load of the play screen
 * starts stepping through StaticData.TutorialSteps by index. Each step shows a message, highlights
 * and enables one UI element looked up by key in a registry that UI parts fill and empty, and may
 * hold or release global input. Steps advance through Continue, either after an elapsed-time delay
 * or when Trigger gets the step's expected trigger; the menu handlers can skip ahead or quit.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MIMELIO.TutorialScreen
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Zero means a seed is taken from Environment.TickCount when the session is built; any
        /// other value is written to the game state unchanged.
        /// </summary>
        [SerializeField]
        int _seed;

        [SerializeField]
        [Space(10)]
        Image _pointer;

        [SerializeField]
        TutorialMessageBox _messageBox;

        [SerializeField]
        BoxHighlight _boxHighlight;

        [SerializeField]
        List<RectTransform> _tutorialMessagePositions;

        [SerializeField]
        CanvasGroup _overlayLayer;

        [SerializeField]
        GameObject _monkeyMenu;

        [SerializeField]
        BugReportDialog _bugReportDialog;

        /// <summary>
        /// Steps name elements by key, so an element may register after its step has started and
        /// RegisterTutorialElement will still apply that step to it.
        /// </summary>
        private Dictionary<string, RectTransform> _activeTutorialElements = new Dictionary<string, RectTransform>();

        /// <summary>
        /// The last target PointAtElement placed the pointer beside, so repeat calls for the same
        /// target do nothing.
        /// </summary>
        private RectTransform _currentPointerTarget = null;

        private float _currentPointerTimeRemaining = 0;

        /// <summary>
        /// Both Start and the sceneLoaded callback can start InitTutorial, and this flag lets only
        /// the first of them run it.
        /// </summary>
        private bool _initializeCalled = false;

        public int TutorialStep => _tutorialStep;
        private int _tutorialStep;
        /// <summary>
        /// Keys the current step asked for, kept even while nothing is registered under them so a
        /// later registration can apply them; set to null when the element is cleared.
        /// </summary>
        private string _highlightedElementKey;
        private string _enabledElementKey;

        private RectTransform _highlightedElement;
        private RectTransform _enabledElement;

        /// <summary>
        /// Net number of holds this manager requested from AnyInputCatcher: DisableAnyInput steps
        /// add one and EnableAnyInput steps remove one, and OnDestroy releases what is left.
        /// </summary>
        private int _inputHolds;

        /// <summary>
        /// Returns the game object names of the registered elements, not their keys, in the
        /// dictionary's enumeration order.
        /// </summary>
        public List<string> ActiveTutorialElements
        {
            get
            {
                List<string> names = new List<string>(_activeTutorialElements.Count);
                foreach (RectTransform rt in _activeTutorialElements.Values)
                {
                    names.Add(rt.gameObject.name);
                }
                return names;
            }
        }

        /// <summary>
        /// Loads the tutorial scene additively only when it is not already loaded, so a second call
        /// does not add a second copy.
        /// </summary>
        public static void BeginTutorial()
        {
            string levelName = GameModule.GetName(GameModule.Id.Tutorial);
            if (!SceneManager.GetSceneByName(levelName).IsValid())
            {
                SceneManager.LoadScene(levelName, LoadSceneMode.Additive);
            }
        }
        /// <summary>
        /// Unloading is asynchronous, so the scene is still present when this call returns.
        /// </summary>
        public static void EndTutorial()
        {
            string levelName = GameModule.GetName(GameModule.Id.Tutorial);
            if (SceneManager.GetSceneByName(levelName).IsValid())
            {
                SceneManager.UnloadSceneAsync(levelName);
            }
        }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only by the object it points to, so a newer
        /// instance replaces it and the destruction of an older one does not clear it.
        /// </summary>
        private static TutorialManager _instance;
        public static TutorialManager Instance
        {
            get
            {
                return _instance;
            }
        }
        public static bool Exists
        {
            get
            {
                return _instance != null;
            }
        }

        /// <summary>
        /// Reads the step at _tutorialStep, so it is only valid while the index is below
        /// TutorialSteps.Length.
        /// </summary>
        public bool WaitingForZoom
        {
            get
            {
                return StaticData.TutorialSteps[_tutorialStep].Trigger == TutorialTrigger.Zoom;
            }
        }

        private void Awake()
        {
            _instance = this;

            _boxHighlight.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                // Returns every hold still counted so that input is not left blocked after the
                // manager is gone.
                for (int i = 0; i < _inputHolds; i++)
                {
                    AnyInputCatcher.Instance.ReleaseHold();
                }
                _inputHolds = 0;

                _instance = null;
            }
        }
        private void OnEnable()
        {
            // This is to capture the Play screen load.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Covers a core scene that was loaded before this component started and so raises no
        /// sceneLoaded event for it; OnSceneLoaded covers the other order.
        /// </summary>
        private void Start()
        {
            string coreName = GameModule.GetName(GameModule.Id.Core);
            if (!_initializeCalled)
            {
                if (SceneManager.GetSceneByName(coreName).IsValid())
                {
                    StartCoroutine(InitTutorial());
                }
            }
        }
        /// <summary>
        /// Pairs with the subscription in OnEnable, so the callback only runs while the component
        /// is enabled.
        /// </summary>
        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        IEnumerator InitTutorial()
        {
            // Set before the first yield, so a sceneLoaded callback that arrives during the wait
            // cannot start a second setup.
            _initializeCalled = true;
            /* Delays for scene transitions or updates */
            yield return new WaitForEndOfFrame();
            Debug.Log("Tutorial starting.");

            /* Init Session */
            Session session = AppManager.Instance.CreateSession();

            // Options
            var options = AppManager.Instance.Options.SetupOptions;
            // Overwrites the shared setup options with the fixed tutorial game: one player,
            // solitaire, Apprentice difficulty, and two characters, each with an empty variant
            // selection.
            options.BookId = BookId.StormFront;
            options.Characters = new CharacterId[] { CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter };
            options.Difficulty = Difficulty.Apprentice;
            options.GameType = GameType.Solitaire;
            options.NumberOfPlayers = 1;
            options.TableTalkMode = TableTalkMode.Normal;
            options.HarryVariants = new List<int>();
            options.Variants = new MIMELIO.Data.VariantSelection[] { new MIMELIO.Data.VariantSelection(), new MIMELIO.Data.VariantSelection() };

            // The game state must exist before the seed and tutorial flag are written to it, and
            // both are set before the solitaire host is started.
            session.InitializeGameState();
            if (_seed == 0)
            {
                _seed = System.Environment.TickCount;
            }
            session.GameState.Seed = _seed;
            session.GameState.IsTutorial = true;
            session.InitializeSolitaireHost();

            // OnSceneLoaded starts the steps once the scene named for the play screen loads.
            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
        }

        IEnumerator StartTutorial()
        {
            // Waits one frame. The Options-Overlay key must be registered by then, or the
            // dictionary indexer throws KeyNotFoundException.
            yield return null;

            _activeTutorialElements["Options-Overlay"].gameObject.tag = "Tutorial";

            StartCoroutine(RunTutorialStep());
        }

        IEnumerator RunTutorialStep()
        {
            // Each step is applied a frame after it is requested, whether that request comes from
            // StartTutorial, Continue or MonkeySkip.
            yield return null;

            Data.TutorialStep step = StaticData.TutorialSteps[_tutorialStep];

            // With a delay, the old highlight and message are cleared so that nothing stale shows
            // while waiting. An ElapsedTime step then advances at once without showing anything
            // itself: for example, Delay 2 waits two seconds and calls Continue.
            if (step.Delay > 0)
            {
                UnhighlightElement();
                _messageBox.Hide();
                yield return new WaitForSeconds(step.Delay);

                if (step.Trigger == TutorialTrigger.ElapsedTime)
                {
                    Continue();
                    yield break;
                }
            }

            // Set Prompt
            if (string.IsNullOrEmpty(step.MessageKey))
            {
                _messageBox.Hide();
            }
            else if (step.SubArgs == null)
            {
                // MessagePosition is cast to an index into _tutorialMessagePositions, so the list
                // needs a socket for every position that a step uses.
                _messageBox.ShowKey(step.MessageKey, _tutorialMessagePositions[(int)step.MessagePosition], step.ContinueButton);
            }
            else
            {
                // Each argument is turned into a string and placed into the localized format by
                // position, so {0} takes the text of SubArgs[0].
                string[] subArgsToL = new string[step.SubArgs.Length];
                for (int i = 0; i < subArgsToL.Length; i++)
                {
                    subArgsToL[i] = step.SubArgs[i].GetString();
                }
                _messageBox.ShowMessage(string.Format(LocalizationManager.GetString(StringDomain.UI, "Tutorial-Step-" + step.MessageKey), subArgsToL), _tutorialMessagePositions[(int)step.MessagePosition], step.ContinueButton);
            }

            // Highlight Element
            HighlightElement(step.HighlightElement, step.HighlightColor);

            // Enable Element
            EnableElement(step.EnableElement);

            // Restore Interactions
            if (step.DisableAnyInput)
            {
                // A step with both flags requests a hold and then releases it, which leaves the
                // count unchanged.
                _inputHolds++;
                AnyInputCatcher.Instance.RequestHold();
            }
            if (step.EnableAnyInput)
            {
                _inputHolds--;
                AnyInputCatcher.Instance.ReleaseHold();
            }
        }

        /// <summary>
        /// Puts the pointer at the target's vertical middle, beside the edge that faces the screen
        /// centre. World corners run bottom-left, top-left, top-right, bottom-right. For example,
        /// on a 1920-wide screen a target at x 500 gives 500 - 960 = -460, so the pointer goes
        /// unflipped at the right edge; a target right of centre gets it at the left edge, mirrored
        /// with x scale -1.
        /// </summary>
        private void PointAtElement(RectTransform target)
        {
            if (target == _currentPointerTarget)
            {
                return;
            }

            _currentPointerTarget = target;
            Vector3[] corners = new Vector3[4];
            target.GetWorldCorners(corners);

            _pointer.gameObject.SetActive(true);
            float y = corners[0].y + ((corners[1].y - corners[0].y) / 2f);
            float x = target.position.x - Screen.width / 2;
            if (x < 0)
            {
                _pointer.transform.localScale = new Vector3(1, 1, 1);
                _pointer.transform.position = new Vector3(corners[2].x, y, _pointer.transform.position.z);
            }
            else
            {
                _pointer.transform.localScale = new Vector3(-1, 1, 1);
                _pointer.transform.position = new Vector3(corners[0].x, y, _pointer.transform.position.z);
            }
        }

        /// <summary>
        /// Takes the origin from the world bottom-left corner but the size from the local rect
        /// times scale: a 200x100 rect with scale (0.5, 2) gives a size of 100x200.
        /// </summary>
        public static Rect WorldRect(RectTransform rt, Vector2 scale)
        {
            Vector3[] corners = new Vector3[4];
            // Get corners in world space
            rt.GetWorldCorners(corners);

            Vector3 bottomLeft = corners[0]; // Bottom-left corner of rect
            Vector2 size = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y); // Dimensions of the rect

            return new Rect(bottomLeft, size);
        }

        private void HidePointer()
        {
            _pointer.gameObject.SetActive(false);
        }

        /// <summary>
        /// A core scene load starts the session setup at most once. A play screen load runs
        /// StartTutorial, and it does so on each such load.
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if(scene.name == GameModule.GetName(GameModule.Id.Core))
            {
                if(_initializeCalled)
                {
                    return;
                }
                StartCoroutine(InitTutorial());
                return;
            }
            if (scene.name == GameScreen.GetName(GameScreen.Id.Play))
            {
                StartCoroutine(StartTutorial());
            }
        }

        /// <summary>
        /// Advances by one. Reaching exactly TutorialSteps.Length ends the tutorial and returns
        /// control to the play screen instead of running a step: with 10 steps, Continue from step
        /// 9 makes 10 and ends.
        /// </summary>
        public void Continue()
        {
            _tutorialStep++;

            if (StaticData.TutorialSteps.Length == _tutorialStep)
            {
                // Tutorial is over
                EndTutorial();

                PlayScreenManager.Instance.EndTutorialControls();
                return;
            }

            StartCoroutine(RunTutorialStep());
        }

        /// <summary>
        /// Advances only when the trigger matches the current step's trigger, first clearing that
        /// step's highlight and enabled element; the return value tells the caller whether it
        /// advanced.
        /// </summary>
        public bool Trigger(TutorialTrigger trigger)
        {
            if (StaticData.TutorialSteps[_tutorialStep].Trigger == trigger)
            {
                UnhighlightElement();
                DisableElement();

                Continue();
                return true;
            }
            return false;
        }

        // ----- Monkey -----
        public void ShowMonkeyPanel()
        {
            // The overlay starts transparent and fades in over a quarter second.
            _overlayLayer.alpha = 0;
            _overlayLayer.gameObject.SetActive(true);

            _monkeyMenu.gameObject.SetActive(true);
            LeanTween.alphaCanvas(_overlayLayer, 1, 0.25f);
        }

        public bool IsMonkeyPanelShowing
        {
            get { return _monkeyMenu.gameObject.activeSelf; }
        }

        private void HideMonkeyPanel()
        {
            // The panels are switched off only when the fade-out completes, so the overlay stays
            // visible while it fades.
            LeanTween.alphaCanvas(_overlayLayer, 0, 0.25f).setOnComplete(() =>
            {
                _bugReportDialog.gameObject.SetActive(false);
                _monkeyMenu.gameObject.SetActive(false);
                _overlayLayer.gameObject.SetActive(false);
            } );
        }

        public void MonkeyReturn()
        {
            HideMonkeyPanel();
        }

        /// <summary>
        /// Resumes the saved showdown game and jumps to the first step whose MessageKey is
        /// No-More-Cards. If no step has that key, the index stays the same and the current step
        /// runs again.
        /// </summary>
        public void MonkeySkip()
        {
            HideMonkeyPanel();
            AppManager.Instance.ResumeGame(GameToLoad.TutShowdown);
            for(int i = 0; i < StaticData.TutorialSteps.Length; i++)
            {
                if(StaticData.TutorialSteps[i].MessageKey == "No-More-Cards")
                {
                    _tutorialStep = i;
                    break;
                }
            }
            StartCoroutine(RunTutorialStep());
        }

        public void MonkeyReportBug()
        {
            _bugReportDialog.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unloads the tutorial scene, drops the session and returns to the start menu.
        /// </summary>
        public void MonkeyQuit()
        {
            HideMonkeyPanel();
            EndTutorial();
            AppManager.Instance.DestroySession();
            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
        }

        /// <summary>
        /// Does nothing for the key already enabled; otherwise the old element is untagged first.
        /// The key is stored even when nothing is registered under it, so RegisterTutorialElement
        /// can enable the element when it arrives. A null or empty key only clears.
        /// </summary>
        private void EnableElement(string key)
        {
            if(_enabledElementKey == key)
            {
                return;
            }
            DisableElement();

            _enabledElementKey = key;
            _enabledElement = null;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (_activeTutorialElements.TryGetValue(key, out RectTransform go))
            {
                EnableElement(go);
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes the element's own graphic and skips inactive ones, and
        /// only graphics that take raycasts get the Tutorial tag.
        /// </summary>
        private void EnableElement(RectTransform rt)
        {
            if (rt == null)
            {
                return;
            }
            _enabledElement = rt;

            Graphic[] graphics = rt.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i].raycastTarget)
                {
                    graphics[i].gameObject.tag = "Tutorial";
                }
            }
        }

        private void DisableElement()
        {
            DisableElement(_enabledElement);
        }

        /// <summary>
        /// Acts only on the element that is currently enabled: it returns its raycast graphics to
        /// Untagged and clears both the key and the element.
        /// </summary>
        private void DisableElement(RectTransform rt)
        {
            if (rt == null)
            {
                return;
            }
            if(rt != _enabledElement)
            {
                return;
            }
            Graphic[] graphics = rt.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i].raycastTarget)
                {
                    graphics[i].gameObject.tag = "Untagged";
                }
            }
            _enabledElement = null;
            _enabledElementKey = null;
        }

        /// <summary>
        /// As with EnableElement, a repeated key does nothing and an unregistered key is remembered
        /// for later. A stored element that has been destroyed compares equal to null through
        /// Unity's overloaded ==, so that case is logged as an error.
        /// </summary>
        private void HighlightElement(string key, Color color)
        {
            if (_highlightedElementKey == key)
            {
                return;
            }
            _highlightedElementKey = key;
            _highlightedElement = null;

            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (_activeTutorialElements.TryGetValue(key, out RectTransform go))
            {
                if (go == null)
                {
                    Debug.LogError("Key " + key + " is no longer pointing to a valid game object.");
                    return;
                }
                HighlightElement(go, color);
            }

        }

        private void HighlightElement(RectTransform rt, Color color)
        {
            if (rt == null)
            {
                return;
            }
            _highlightedElement = rt;

            _boxHighlight.SetTarget(rt.transform, color);
        }

        private void UnhighlightElement()
        {
            UnhighlightElement(_highlightedElement);
        }

        /// <summary>
        /// Ignores any element other than the highlighted one, so clearing a stale element leaves
        /// the current highlight in place.
        /// </summary>
        private void UnhighlightElement(RectTransform go)
        {
            if (go == null)
            {
                return;
            }
            if(go != _highlightedElement)
            {
                return;
            }

            _boxHighlight.ClearTarget(go.transform);

            _highlightedElementKey = null;
            _highlightedElement = null;
        }

        /// <summary>
        /// Replaces any element already stored under the key. If the current step is waiting on
        /// this key, the element gets that step's highlight colour and tags at once.
        /// </summary>
        public void RegisterTutorialElement(string key, RectTransform element)
        {
            _activeTutorialElements[key] = element;

            // If this newly registered element is the one currently highlighted or enabled, do that now
            if (key == _highlightedElementKey)
            {
                HighlightElement(element, StaticData.TutorialSteps[_tutorialStep].HighlightColor);
            }
            if (key == _enabledElementKey)
            {
                EnableElement(element);
            }
        }

        /// <summary>
        /// Removes the entry only while it still holds this element, so a newer element under the
        /// same key survives when an older one unregisters.
        /// </summary>
        public void UnregisterTutorialElement(string key, RectTransform element)
        {
            if (_activeTutorialElements.TryGetValue(key, out RectTransform go))
            {
                if(go == element)
                {
                    _activeTutorialElements.Remove(key);
                }
            }
        }

        /// <summary>
        /// Only action card views are handled. Each child found by path is registered under a fixed
        /// Zoom key, and a child that is not found is skipped.
        /// </summary>
        public void RegisterZoomedCard(MIMELIO.View.CardView cardView)
        {
            if (cardView is MIMELIO.View.ActionCardView)
            {
                RectTransform rt;
                rt = cardView.transform.Find("Front/Fate Display") as RectTransform;
                if (rt != null)
                {
                    RegisterTutorialElement("Zoom-Fate", rt);
                }
                rt = cardView.transform.Find("Front/Clues Display") as RectTransform;
                if (rt != null)
                {
                    RegisterTutorialElement("Zoom-Clues", rt);
                }
                rt = cardView.transform.Find("Front/Range Display") as RectTransform;
                if (rt != null)
                {
                    RegisterTutorialElement("Zoom-Range", rt);
                }
            }
        }
        /// <summary>
        /// Mirrors RegisterZoomedCard: each key is removed only while it still points at this
        /// card's part.
        /// </summary>
        public void UnregisterZoomedCard(MIMELIO.View.CardView cardView)
        {
            if (cardView is MIMELIO.View.ActionCardView)
            {
                RectTransform rt;
                rt = cardView.transform.Find("Front/Fate Display") as RectTransform;
                if (rt != null)
                {
                    UnregisterTutorialElement("Zoom-Fate", rt);
                }
                rt = cardView.transform.Find("Front/Clues Display") as RectTransform;
                if (rt != null)
                {
                    UnregisterTutorialElement("Zoom-Clues", rt);
                }
                rt = cardView.transform.Find("Front/Range Display") as RectTransform;
                if (rt != null)
                {
                    UnregisterTutorialElement("Zoom-Range", rt);
                }
            }
        }
    }
}
