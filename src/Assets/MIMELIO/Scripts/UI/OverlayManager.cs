/*
 * Shows modal UI overlays (dialogs, card reveals, action reports, prompts) one at a time over a
 * dimming cover, plus a separate short text splash. Each Show method instantiates a prefab under
 * the overlay container and fills it with localized text built from StaticData, Session game state
 * and AppManager report templates. It then enqueues the overlay and calls CheckQueue. CheckQueue
 * presents the queue head only while no overlay is current, and HideOverlay empties that slot and
 * advances the queue. ShowOverlay takes a ViewSequencer lock that HideOverlay releases, so the two
 * calls must stay paired. Splash variants set OnShow to schedule their own hide and callback.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Gameplay;
using MIMELIO.Sound;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    /// <summary>
    /// Scene singleton that owns the overlay queue, the cover image and the simple-message label.
    /// Callers never show overlays directly; they call a Show method and receive results through
    /// the callbacks they pass in.
    /// </summary>
    public class OverlayManager : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds of every pop-in and pop-out tween here. It is also the delay before
        /// an overlay's OnShow runs, so splash timers start only once the pop-in has finished.
        /// </summary>
        public const float OverlayPopTime = 0.3f;
        /// <summary>
        /// Target alpha of the cover image while any overlay or splash message is up.
        /// </summary>
        private const float CoverAlpha = 0.75f;
        /// <summary>
        /// Base on-screen time in seconds for splashes. Card and action splashes multiply it by
        /// AppManager.AnimationScale; the text and character splashes use it unscaled.
        /// </summary>
        private const float SimpleMessageDuration = 2.5f;

        /// <summary>
        /// Set in Awake and used by other code to reach this manager.
        /// </summary>
        public static OverlayManager Instance { get; private set; }

        #region [Inspector Variables]

        /// <summary>
        /// Parent for every instantiated overlay. Each one is attached with worldPositionStays
        /// false, so it keeps the prefab's local layout instead of its world position.
        /// </summary>
        [SerializeField]
        private RectTransform _overlayContainer = null;

        /// <summary>
        /// Full-screen dimming image, faded in by ShowCover and faded out and deactivated by
        /// HideCover.
        /// </summary>
        [SerializeField]
        private Image _cover = null;

        /// <summary>
        /// Label for SplashStringMessage. It needs a CanvasGroup, which Awake caches for the fade
        /// tweens.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _simpleMessage = null;

        [SerializeField]
        private TextDialog _textDialogPrefab = null;

        [SerializeField]
        private SingleCardOverlay _singleCardOverlayPrefab = null;

        [SerializeField]
        private CharacterSelectDialog _characterSelectDialogPrefab = null;

        [SerializeField]
        private CharacterMultiSelectDialog _characterMultiSelectDialogPrefab = null;

        [SerializeField]
        private OptionSelectDialog _optionSelectDialogPrefab = null;

        [SerializeField]
        private StuntCardSelectDialog _stuntCardSelectDialogPrefab = null;

        [SerializeField]
        private CharacterMessageDialog _characterMessageDialogPrefab = null;

        [SerializeField]
        private PickTalentOverlay _pickTalentOverlay = null;

        [SerializeField]
        private ActionToTargetOverlay _actionToTargetOverlay = null;

        [SerializeField]
        private ActionToRowOverlay _actionToRowOverlay = null;

        [SerializeField]
        private DrawActionOverlay _drawActionOverlay = null;

        [SerializeField]
        private FlipCardOverlay _flipCardOverlay = null;

        [SerializeField]
        private ShowCardOverlay _showCardOverlay = null;

        [SerializeField]
        private FireTalentOverlay _fireTalentOverlay = null;

        [SerializeField]
        private ModifyRollOverlay _modifyRollOverlayPrefab = null;

        [SerializeField]
        private ShowdownPollDialog _showdownPollDialog = null;

        [SerializeField]
        private CharacterDetailDialog _characterDetailDialog = null;

        [SerializeField]
        private DeckCardSelectionDialog _selectFromDeckDialog = null;

        [SerializeField]
        private ConfirmActionDialog _actionConfirmationDialog = null;

        [SerializeField]
        private PassConfirmDialog _passConfirmDialog = null;

        [SerializeField]
        private ShowdownOverlay _showdownOverlay = null;

        [SerializeField]
        private ShowdownRollDialog _showdownRollDialog = null;

        #endregion [Inspector Variables]
        #region [Member Variables]

        /// <summary>
        /// Overlay now on screen; null means the queue may advance. Only CheckQueue sets it and
        /// only HideOverlay clears it.
        /// </summary>
        private Overlay _currentOverlay = null;
        /// <summary>
        /// Half-size start and end scale for the pop-in and pop-out tweens. z stays at 1 so the
        /// overlay never collapses in depth.
        /// </summary>
        private readonly Vector3 OverlayMinScale = new Vector3(0.5f, 0.5f, 1f);
        /// <summary>
        /// Tracks whether the cover was last shown or hidden, so CheckQueue does not restart a fade
        /// that is already under way.
        /// </summary>
        private bool _coverDisplayed = false;
        /// <summary>
        /// FIFO of overlays that are created and initialized but not yet shown. Every Show method
        /// appends here, so overlays appear in call order.
        /// </summary>
        private Queue<Overlay> _overlayQueue = new Queue<Overlay>();
        /// <summary>
        /// Cached in Awake to avoid calling GetComponent on each splash.
        /// </summary>
        private CanvasGroup _simpleMessageCG = null;
        #endregion [Member Variables]

        /// <summary>
        /// Copied into each ShowdownOverlay when it is created. Changing it later does not affect
        /// an overlay that is already built or queued.
        /// </summary>
        public bool CanStartShowdown { get; set; }
        /// <summary>
        /// Backing field for CanUseStunt.
        /// </summary>
        bool _canUseStunt;
        /// <summary>
        /// The setter also pushes the new value into a CharacterDetailDialog if one is current. A
        /// queued detail dialog keeps the value it copied at creation in ShowCharacterDetailDialog.
        /// </summary>
        public bool CanUseStunt {
            get { return _canUseStunt; }
            set {
                _canUseStunt = value;
                // Only the on-screen overlay is checked; queued overlays are not touched.
                if (_currentOverlay is CharacterDetailDialog) {
                    (_currentOverlay as CharacterDetailDialog).EnableStunt = value;
                }
            }
        }

        #region [Mono Methods]

        /// <summary>
        /// Registers the singleton and caches the message CanvasGroup before any Show call can run.
        /// </summary>
        void Awake()
        {
            Instance = this;
            _simpleMessageCG = _simpleMessage.GetComponent<CanvasGroup>();
        }

        #endregion [Mono Methods]
        #region [Public Methods]

        /// <summary>
        /// Timed splash. The message pops in for 0.3 s, and after 2.5 + 0.3 = 2.8 s the fade-out
        /// starts. The callback runs when that 0.3 s fade completes, about 3.1 s after the call.
        /// </summary>
        public void SplashStringMessage(string message, System.Action callback)
        {
            SplashStringMessage(message);
            // This delayed call is not tied to a GameObject, so LeanTween.cancel on the label does
            // not stop it. A second splash inside the window is still hidden on the first one's
            // schedule.
            LeanTween.delayedCall(SimpleMessageDuration + OverlayPopTime, () => { UnsplashMessage(callback); });
        }

        /// <summary>
        /// Same as the string overload, with the text looked up in the UI string domain.
        /// </summary>
        public void SplashKeyMessage(string key, System.Action callback)
        {
            SplashStringMessage(LocalizationManager.GetString(StringDomain.UI, key), callback);
        }

        /// <summary>
        /// Shows the message with no auto-hide; callers must call UnsplashMessage. This path
        /// bypasses the overlay queue and shows the cover directly.
        /// </summary>
        public void SplashStringMessage(string message)
        {
            RectTransform rt = _simpleMessage.transform as RectTransform;
            ShowCover();
            _simpleMessage.gameObject.SetActive(true);
            _simpleMessage.text = message;
            _simpleMessage.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            // Cancels pending tweens on the label, including an unsplash fade whose onComplete
            // would otherwise deactivate the label just after it was re-shown.
            LeanTween.cancel(_simpleMessage.gameObject);
            LeanTween.alphaCanvas(_simpleMessageCG, 1, OverlayPopTime);
            LeanTween.scale(rt, Vector3.one, OverlayPopTime);
        }

        /// <summary>
        /// Untimed splash of a localized UI string; pair it with UnsplashMessage.
        /// </summary>
        public void SplashKeyMessage(string key)
        {
            SplashStringMessage(LocalizationManager.GetString(StringDomain.UI, key));
        }

        /// <summary>
        /// Shrinks and fades the splash message, starts the cover fade as the alpha tween begins,
        /// then deactivates the label and runs the optional callback.
        /// </summary>
        public void UnsplashMessage(System.Action callback = null)
        {
            RectTransform rt = _simpleMessage.transform as RectTransform;
            LeanTween.scale(rt, new Vector3(0.5f, 0.5f, 1), OverlayPopTime);
            // The callback is attached to the alpha tween's onComplete, so it runs only after the
            // full 0.3 s fade.
            LeanTween.alphaCanvas(_simpleMessageCG, 0, OverlayPopTime)
                .setOnStart(() => HideCover())
                .setOnComplete(() => {
                    _simpleMessage.gameObject.SetActive(false);
                    callback?.Invoke();
                });
        }

        /// <summary>
        /// Queues a TextDialog with up to three buttons. Null labels and callbacks are passed
        /// through to TextDialog.Initialize unchanged. The opt-out toggle and its change handler
        /// are passed through as well.
        /// </summary>
        public void ShowTextDialog(string title, string body, string button0, System.Action button0Callback = null,
            string button1 = null, System.Action button1Callback = null,
            string button2 = null, System.Action button2Callback = null, bool showOptOut = false, System.Action<bool> optOutChanged = null)
        {
            TextDialog overlay = Instantiate<TextDialog>(_textDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(title, body,
                button0, button0Callback,
                button1, button1Callback,
                button2, button2Callback, showOptOut, optOutChanged);
            // Enqueue comes before CheckQueue so the dialog shows immediately when nothing else is
            // up; otherwise it waits its turn.
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Buttonless text dialog that hides itself. OnShow fires 0.3 s after the pop-in begins,
        /// then hides after a fixed 2.5 s and runs done.
        /// </summary>
        public void SplashTextDialog(string title, string body, System.Action done)
        {
            TextDialog overlay = Instantiate<TextDialog>(_textDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(title, body,
                null, null,
                null, null,
                null, null, false, null);
            _overlayQueue.Enqueue(overlay);
            // OnShow is set after enqueueing but before CheckQueue, which is the only point where
            // this dialog can be shown and read OnShow.
            overlay.OnShow = () => {
                // The delayed call is bound to the overlay's GameObject. If anything hides the
                // overlay first, HideOverlay's LeanTween.cancel drops this timer and done is not
                // run from here.
                LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration, () => {
                    HideOverlay(overlay);
                    done?.Invoke();
                });
            };
            CheckQueue();
        }

        /// <summary>
        /// Queues a character portrait message with one close button. isKey is forwarded, so the
        /// dialog decides whether body is a string key or literal text.
        /// </summary>
        public void ShowCharacterMessageDialog(CharacterId characterId, string body, bool isKey, string closeButton, System.Action closeCallback = null)
        {
            CharacterMessageDialog overlay = Instantiate<CharacterMessageDialog>(_characterMessageDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, body, isKey, closeButton, closeCallback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Self-hiding variant with no close button. closeCallback is passed to Initialize and is
        /// also invoked after the 2.5 s auto-hide.
        /// </summary>
        public void SplashCharacterMessageDialog(CharacterId characterId, string body, bool isKey, System.Action closeCallback = null)
        {
            CharacterMessageDialog dialog = Instantiate<CharacterMessageDialog>(_characterMessageDialogPrefab);
            dialog.transform.SetParent(_overlayContainer, false);
            dialog.Initialize(characterId, body, isKey, null, closeCallback);
            _overlayQueue.Enqueue(dialog);
            dialog.OnShow = () => {
                LeanTween.delayedCall(dialog.gameObject, SimpleMessageDuration, () => {
                    HideOverlay(dialog);
                    closeCallback?.Invoke();
                });
            };
            CheckQueue();
        }

        /// <summary>
        /// Default filter that lets every character through.
        /// </summary>
        public static bool NullCharacterFilter(CharacterId characterId) { return true; }

        /// <summary>
        /// Queues a character picker with an explicit filter. The min and max selection counts,
        /// self inclusion and cancel behaviour are all forwarded to the dialog.
        /// </summary>
        public void ShowCharacterSelectDialog(string title, string body, bool includeSelf, bool selectPlayer,
            int minSelections, int maxSelections,
            System.Action<List<Turn>> okCallback, bool canCancel, System.Action cancelCallback, System.Func<CharacterId, bool> filter)
        {
            CharacterSelectDialog overlay = Instantiate<CharacterSelectDialog>(_characterSelectDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(title, body, includeSelf, selectPlayer,
                minSelections, maxSelections, okCallback, canCancel, cancelCallback, filter);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Same as the filtered overload but accepts every character through NullCharacterFilter,
        /// with cancelCallback optional.
        /// </summary>
        public void ShowCharacterSelectDialog(string title, string body, bool includeSelf, bool selectPlayer,
                int minSelections, int maxSelections,
                System.Action<List<Turn>> okCallback, bool canCancel, System.Action cancelCallback = null
                )
        {
            CharacterSelectDialog overlay = Instantiate<CharacterSelectDialog>(_characterSelectDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(title, body, includeSelf, selectPlayer,
                minSelections, maxSelections, okCallback, canCancel, cancelCallback, NullCharacterFilter);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Multi-select picker that needs exactly numSelections picks. It always passes true for
        /// the fourth Initialize argument and uses NullCharacterFilter.
        /// </summary>
        public void ShowCharacterMultiSelectDialog(string title, string body, bool includeSelf, int numSelections, System.Action<List<Turn>> okCallback)
        {
            CharacterMultiSelectDialog overlay = Instantiate<CharacterMultiSelectDialog>(_characterMultiSelectDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(title, body, includeSelf, true,
                numSelections, okCallback, NullCharacterFilter);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Reports a discard in a single-card overlay. The card belongs to deckId, actorId supplies
        /// the character name, and fps fills the fate report.
        /// </summary>
        public void ShowDiscardDialog(CharacterId actorId, CharacterId deckId, int cardId, int fps, List<int> fpRoll, bool splash, System.Action callback)
        {
            CharacterDeck actorDeck = StaticData.CharacterDecks[(int)actorId];
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];
            AppManager appMgr = AppManager.Instance;
            // Singular or Plural wording depends on the Number of the deck that owns the card, not
            // on the actor's deck. For example, Number 1 gives "Play-Discard-Singular".
            string template = LocalizationManager.GetString(StringDomain.UI, "Play-Discard-" + (deck.Number == 1 ? "Singular" : "Plural"));
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, actorDeck.StringKey + "-Name");
            // Card titles are looked up as "<StringKey>-Card-<id>-Title" and wrapped in
            // AppManager's card-name template. The action, talent and showdown dialogs below use
            // the same pattern.
            string cardName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Card-" + cardId + "-Title"));
            string fateReport = string.Format(appMgr.FateReportTemplate, fps);
            var dialog = Instantiate<SingleCardOverlay>(_singleCardOverlayPrefab);
            dialog.transform.SetParent(_overlayContainer, false);
            dialog.SetActionCard(deckId, cardId,
                LocalizationManager.GetString(StringDomain.UI, "Play-Discard-Title"),
                string.Format(template, characterName, cardName, fateReport), fpRoll, splash, callback);
            _overlayQueue.Enqueue(dialog);
            // Only splash mode auto-hides. Non-splash overlays rely on the overlay itself, through
            // the callback given to SetActionCard, to close.
            if (splash) {
                dialog.OnShow = () => {
                    LeanTween.delayedCall(dialog.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(dialog);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }

        /// <summary>
        /// Queues a picker over the given card list. filter and numCards decide which cards can be
        /// chosen and how many.
        /// </summary>
        public void ShowSelectFromDeckDialog(CharacterId deckId, string prompt, List<PlayerCardId> deck, System.Func<PlayerCardId, bool> filter, int numCards, System.Action<List<PlayerCardId>> okCallback, bool canCancel, System.Action cancelCallback = null)
        {
            DeckCardSelectionDialog overlay = Instantiate<DeckCardSelectionDialog>(_selectFromDeckDialog);
            overlay.transform.SetParent(_overlayContainer, false);
            // Forces the new instance's layout to be computed immediately, before Initialize fills
            // it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(overlay.transform as RectTransform);
            overlay.Initialize(deckId, prompt, deck, filter, numCards, okCallback, canCancel, cancelCallback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Queues a list of option strings; okCallback receives the chosen index.
        /// </summary>
        public void ShowSelectOptionDialog(CharacterId characterId, string title, string body, List<string> optionStrings, System.Action<int> okCallback)
        {
            OptionSelectDialog overlay = Instantiate<OptionSelectDialog>(_optionSelectDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, title, body, optionStrings, okCallback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Queues the stunt picker. used, canCancel and both callbacks go to
        /// StuntCardSelectDialog.Initialize, which takes them in a different order from this
        /// method's parameters.
        /// </summary>
        public void ShowStuntSelectDialog(string title, string body, bool used, bool canCancel, System.Action<Turn> okCallback, System.Action cancelCallback)
        {
            StuntCardSelectDialog overlay = Instantiate<StuntCardSelectDialog>(_stuntCardSelectDialogPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(overlay.transform as RectTransform);
            overlay.Initialize(title, body, used, okCallback, canCancel, cancelCallback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Reports one action card against one book card. The action type chosen by actionId
        /// selects the title, the template and whether a damage figure is included.
        /// </summary>
        public void ShowActionToTargetDialog(CharacterId characterId, int actionId, int targetId, int damage, System.Action callback, bool splash = false)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            BookDeck deck = Session.Instance.GameState.BookDeck;
            ActionType type = characterDeck.Cards[actionId].Type;
            ActionToTargetOverlay overlay = Instantiate<ActionToTargetOverlay>(_actionToTargetOverlay, _overlayContainer, false);
            string typeString = GetTypeString(type);
            // Key suffix comes from the acting deck's Number, so an Attack from a deck with Number
            // 1 uses "Play-Attack-Singular" and the title "Play-Attack-Title".
            string name = characterDeck.Number == 1 ? "-Singular" : "-Plural";
            string templateKey = "Play-" + typeString;
            string title = LocalizationManager.GetString(StringDomain.UI, templateKey + "-Title");
            string template = LocalizationManager.GetString(StringDomain.UI, templateKey + name);
            string characterKey = characterDeck.StringKey;
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Name");
            string actionName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Card-" + actionId + "-Title"));
            string targetName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Card-" + targetId + "-Title"));
            string body;
            // Attack and Investigate templates take a fourth argument: hits for attacks, clues for
            // investigations. Every other type is formatted with three arguments only.
            switch (type) {
                case ActionType.Attack: {
                        string damageString = string.Format(appMgr.HitsReportTemplate, damage);
                        body = string.Format(template, characterName, actionName, targetName, damageString);
                        break;
                    }
                case ActionType.Investigate: {
                        string damageString = string.Format(appMgr.CluesReportTemplate, damage);
                        body = string.Format(template, characterName, actionName, targetName, damageString);
                        break;
                    }
                default: {
                        body = string.Format(template, characterName, actionName, targetName);
                        break;
                    }
            }
            overlay.Initialize(characterId, actionId, targetId, title, body, splash, callback);
            _overlayQueue.Enqueue(overlay);
            if (splash) {
                overlay.OnShow = () => {
                    LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(overlay);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }

        /// <summary>
        /// Like ShowActionToTargetDialog, but the third format argument is the localized row name.
        /// The overlay receives the list of affected target ids.
        /// </summary>
        public void ShowActionToRowDialog(CharacterId characterId, int actionId, TargetRow row, List<int> targets, int damage, System.Action callback, bool splash = false)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            ActionType type = characterDeck.Cards[actionId].Type;
            ActionToRowOverlay overlay = Instantiate<ActionToRowOverlay>(_actionToRowOverlay, _overlayContainer, false);
            string typeString = GetTypeString(type);
            string name = characterDeck.Number == 1 ? "-Singular" : "-Plural";
            string templateKey = "Play-" + typeString;
            string title = LocalizationManager.GetString(StringDomain.UI, templateKey + "-Title");
            string template = LocalizationManager.GetString(StringDomain.UI, templateKey + name);
            string characterKey = characterDeck.StringKey;
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Name");
            string actionName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Card-" + actionId + "-Title"));
            // Any row other than TargetRow.Upper gets the lower-row text.
            string rowName = LocalizationManager.GetString(StringDomain.UI, row == TargetRow.Upper ? "Play-Upper-Row" : "Play-Lower-Row");
            string body;
            switch (type) {
                case ActionType.Attack: {
                        string damageString = string.Format(appMgr.HitsReportTemplate, damage);
                        body = string.Format(template, characterName, actionName, rowName, damageString);
                        break;
                    }
                case ActionType.Investigate: {
                        string damageString = string.Format(appMgr.CluesReportTemplate, damage);
                        body = string.Format(template, characterName, actionName, rowName, damageString);
                        break;
                    }
                default: {
                        body = string.Format(template, characterName, actionName, rowName);
                        break;
                    }
            }
            overlay.Initialize(characterId, actionId, targets, title, body, splash, callback);
            _overlayQueue.Enqueue(overlay);
            if (splash) {
                overlay.OnShow = () => {
                    LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(overlay);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }

        /// <summary>
        /// Reports one action hitting several book cards. The template key includes the target
        /// count, for example "Play-Attack-2-Plural" for two targets from a plural deck.
        /// </summary>
        public void ShowActionToMultipleTargetsDialog(CharacterId characterId, int actionId, List<int> targets, int damage, System.Action callback, bool splash = false)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            ActionType type = characterDeck.Cards[actionId].Type;
            ActionToRowOverlay overlay = Instantiate<ActionToRowOverlay>(_actionToRowOverlay, _overlayContainer, false);
            string typeString = GetTypeString(type);
            string name = characterDeck.Number == 1 ? "-Singular" : "-Plural";
            string templateKey = "Play-" + typeString;
            string title = LocalizationManager.GetString(StringDomain.UI, templateKey + "-Title");
            // Each possible target count needs its own localized template, because the number of
            // placeholders grows with the list.
            string template = LocalizationManager.GetString(StringDomain.UI, templateKey + "-" + targets.Count + name);
            string characterKey = characterDeck.StringKey;
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Name");
            string actionName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Card-" + actionId + "-Title"));
            // Layout is {0} character, {1} action, {2} damage text and {3} onward the target
            // names. With two targets the array has 5 slots, and the names sit in slots 3 and 4.
            object[] args = new object[3 + targets.Count];
            args[0] = characterName;
            args[1] = actionName;
            for (int idx = 0; idx < targets.Count; ++idx) {
                string targetKey = Session.Instance.GameState.BookDeck.StringKey + "-Card-" + targets[idx] + "-Title";
                args[idx + 3] = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.BookDeck, targetKey));
            }
            string body;
            switch (type) {
                case ActionType.Attack: {
                        args[2] = string.Format(appMgr.HitsReportTemplate, damage);
                        body = string.Format(template, args);
                        break;
                    }
                case ActionType.Investigate: {
                        args[2] = string.Format(appMgr.CluesReportTemplate, damage);
                        body = string.Format(template, args);
                        break;
                    }
                default: {
                        // Non-damage actions still fill slot 2 with an empty string, so targets
                        // stay at {3} and above for every action type.
                        args[2] = string.Empty;
                        body = string.Format(template, args);
                        break;
                    }
            }
            overlay.Initialize(characterId, actionId, targets, title, body, splash, callback);
            _overlayQueue.Enqueue(overlay);
            if (splash) {
                overlay.OnShow = () => {
                    LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(overlay);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }

        /// <summary>
        /// Reports an action whose damage is split across targets, one amount per target, using
        /// "Play-&lt;Type&gt;-Distribute" keys with the target count.
        /// </summary>
        public void ShowActionDistributedToTargetsDialog(CharacterId characterId, int actionId, List<TargetAndDamage> targets, System.Action callback, bool splash = false)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            ActionType type = characterDeck.Cards[actionId].Type;
            ActionToRowOverlay overlay = Instantiate<ActionToRowOverlay>(_actionToRowOverlay, _overlayContainer, false);
            string typeString = GetTypeString(type);
            string name = characterDeck.Number == 1 ? "-Singular" : "-Plural";
            string templateKey = "Play-" + typeString + "-Distribute";
            string title = LocalizationManager.GetString(StringDomain.UI, templateKey + "-Title");
            string template = LocalizationManager.GetString(StringDomain.UI, templateKey + "-" + targets.Count + name);
            string characterKey = characterDeck.StringKey;
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Name");
            string actionName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterKey + "-Card-" + actionId + "-Title"));
            // Pairs of name and amount follow the character and action. Three targets give 8
            // slots: 0 character, 1 action, then 2/3, 4/5 and 6/7 for each target's name and
            // amount.
            object[] args = new object[2 + 2 * targets.Count];
            args[0] = characterName;
            args[1] = actionName;
            // Attack amounts are reported as hits; every other action type is reported as clues.
            string damageFormat = type == ActionType.Attack ? appMgr.HitsReportTemplate : appMgr.CluesReportTemplate;
            List<int> targetIds = new List<int>(targets.Count);
            for (int idx = 0; idx < targets.Count; ++idx) {
                string targetKey = Session.Instance.GameState.BookDeck.StringKey + "-Card-" + targets[idx].CardId + "-Title";
                args[2 + 2 * idx] = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.BookDeck, targetKey));
                args[2 + 2 * idx + 1] = string.Format(damageFormat, targets[idx].Damage);
                targetIds.Add(targets[idx].CardId);
            }
            string body = string.Format(template, args);
            overlay.Initialize(characterId, actionId, targetIds, title, body, splash, callback);
            _overlayQueue.Enqueue(overlay);
            if (splash) {
                overlay.OnShow = () => {
                    LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(overlay);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }

        /// <summary>
        /// Reports a talent moving damage between two book cards in a single-card overlay, with no
        /// splash option. callback goes only to SetTalentCard.
        /// </summary>
        public void ShowMoveDamageDialog(CharacterId characterId, int fromCardId, int fromDamage, int toCardId, int toDamage, System.Action callback)
        {
            AppManager appMgr = AppManager.Instance;
            BookDeck deck = Session.Instance.GameState.BookDeck;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            string name = characterDeck.Number == 1 ? "-Singular" : "-Plural";
            string templateKey = "Play-Use-Talent-Move-Damage" + name;
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Name");
            string talentName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Talent-Title"));
            string title = LocalizationManager.GetString(StringDomain.UI, "Play-Talent-Title");
            string template = LocalizationManager.GetString(StringDomain.UI, templateKey);
            string fromName = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Card-" + fromCardId + "-Title");
            string toName = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Card-" + toCardId + "-Title");
            // Foe cards are labelled "Hits" and every other target type "Clues". These raw words,
            // not localized lookups, fill template slots {3} and {6}.
            string fromKey = deck.Cards[fromCardId].Type == TargetType.Foe ? "Hits" : "Clues";
            string toKey = deck.Cards[toCardId].Type == TargetType.Foe ? "Hits" : "Clues";
            var dialog = Instantiate<SingleCardOverlay>(_singleCardOverlayPrefab);
            dialog.transform.SetParent(_overlayContainer, false);
            dialog.SetTalentCard(characterId, title, string.Format(template, characterName, talentName,
                fromDamage, fromKey, fromName, toDamage, toKey, toName), callback);
            _overlayQueue.Enqueue(dialog);
            CheckQueue();
        }

        /// <summary>
        /// Reports drawing a card from a discard pile. deckId and cardId name the card, and
        /// discardPileId decides which wording is used.
        /// </summary>
        public void ShowDrawFromDiscardOverlay(CharacterId actorId, CharacterId discardPileId, CharacterId deckId, int cardId, System.Action callback, bool splash = false)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];
            BookDeck book = Session.Instance.GameState.BookDeck;
            CharacterDeck actor = StaticData.CharacterDecks[(int)actorId];
            DrawActionOverlay overlay = Instantiate<DrawActionOverlay>(_drawActionOverlay, _overlayContainer, false);
            string title = LocalizationManager.GetString(StringDomain.UI, "Play-Draw-Discard-Title");
            string body;
            string actorKey = actor.StringKey;
            string actorName = LocalizationManager.GetString(StringDomain.CharDeck, actorKey + "-Name");
            string deckKey = deck.StringKey;
            string cardName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, deckKey + "-Card-" + cardId + "-Title"));
            // Another character's pile is named only when it differs from the actor and is
            // defined; otherwise the own-pile wording is used.
            if (actorId != discardPileId && discardPileId != CharacterId.Undefined) {
                string number = actor.Number == 1 ? "Singular" : "Plural";
                string key = "Play-Draw-Other-Discard-" + number;
                CharacterDeck discardDeck = StaticData.CharacterDecks[(int)discardPileId];
                string pileKey = discardDeck.StringKey;
                string pileName = LocalizationManager.GetString(StringDomain.CharDeck, pileKey + "-Name");
                string template = LocalizationManager.GetString(StringDomain.UI, key);
                body = string.Format(template, actorName, cardName, pileName);
            } else {
                // Own-pile wording is keyed by the actor's Gender enum name instead of by Singular
                // or Plural.
                string key = "Play-Draw-Discard-" + actor.Gender.ToString();
                string template = LocalizationManager.GetString(StringDomain.UI, key);
                body = string.Format(template, actorName, cardName);
            }
            overlay.Initialize(deckId, cardId, title, body, splash, callback);
            _overlayQueue.Enqueue(overlay);
            if (splash) {
                overlay.OnShow = () => {
                    LeanTween.delayedCall(overlay.gameObject, SimpleMessageDuration * appMgr.AnimationScale, () => {
                        HideOverlay(overlay);
                        callback?.Invoke();
                    });
                };
            }
            CheckQueue();
        }
        /// <summary>
        /// Queues the talent activation overlay; canBeUsed is forwarded.
        /// </summary>
        public void ShowFireTalentOverlay(CharacterId characterId, bool canBeUsed)
        {
            FireTalentOverlay overlay = Instantiate<FireTalentOverlay>(_fireTalentOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, canBeUsed);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Queues the roll editor. maxChange bounds the edits, and the callback receives the
        /// resulting roll list.
        /// </summary>
        public void ShowModifyRollOverlay(CharacterId characterId, List<int> originalRoll, int maxChange, string title, string text, System.Action<List<int>> callback)
        {
            ModifyRollOverlay overlay = Instantiate<ModifyRollOverlay>(_modifyRollOverlayPrefab);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, originalRoll, maxChange, title, text, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Maps target types to key fragments. Unlisted values return null, which string
        /// concatenation treats as empty.
        /// </summary>
        private static string GetTypeString(TargetType type)
        {
            string typeString = null;
            switch (type) {
                case TargetType.Advantage:
                    typeString = "Advantage"; break;
                case TargetType.Case:
                    typeString = "Case"; break;
                case TargetType.Foe:
                    typeString = "Obstacle"; break;
                case TargetType.Obstacle:
                    typeString = "Overcome"; break;
            }
            return typeString;
        }

        /// <summary>
        /// Maps action types to the key fragments used by the "Play-" templates above. Unlisted
        /// values return null, which concatenation treats as empty.
        /// </summary>
        private static string GetTypeString(ActionType type)
        {
            string typeString = null;
            switch (type) {
                case ActionType.Attack:
                    typeString = "Attack"; break;
                case ActionType.Investigate:
                    typeString = "Investigate"; break;
                case ActionType.Overcome:
                    typeString = "Overcome"; break;
                case ActionType.TakeAdvantage:
                    typeString = "Take-Advantage"; break;
            }
            return typeString;
        }

        /// <summary>
        /// Builds a pass announcement and hands it to ShowTextDialog with a single OK button that
        /// runs callback.
        /// </summary>
        public void ShowPassDialog(CharacterId deckId, System.Action callback)
        {
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];
            string template = LocalizationManager.GetString(StringDomain.UI, "Play-Pass-" + (deck.Number == 1 ? "Singular" : "Plural"));
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, StaticData.CharacterDecks[(int)deckId].StringKey + "-Name");
            ShowTextDialog(LocalizationManager.GetString(StringDomain.UI, "Play-Pass-Title"),
                string.Format(template, characterName),
                LocalizationManager.GetString(StringDomain.UI, "Dialog-OK"), callback);
        }

        /// <summary>
        /// Queues the pass confirmation, which needs no arguments.
        /// </summary>
        public void ShowPassConfirmDialog()
        {
            PassConfirmDialog overlay = Instantiate<PassConfirmDialog>(_passConfirmDialog);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize();
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Queues the talent picker for the given player index; callback receives the chosen
        /// character.
        /// </summary>
        public void ShowPickTalentOverlay(int playerIndex, System.Action<CharacterId> callback)
        {
            PickTalentOverlay overlay = Instantiate<PickTalentOverlay>(_pickTalentOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(playerIndex, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// The three Show...CardOverlay methods share one prefab and differ only in which
        /// Initialize variant sets it up. front is forwarded to the overlay.
        /// </summary>
        public void ShowTalentCardOverlay(CharacterId characterId, bool front, System.Action callback)
        {
            ShowCardOverlay overlay = Instantiate<ShowCardOverlay>(_showCardOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.InitializeForTalentCard(characterId, front, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        public void ShowStuntCardOverlay(CharacterId characterId, bool front, System.Action callback)
        {
            ShowCardOverlay overlay = Instantiate<ShowCardOverlay>(_showCardOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.InitializeForStuntCard(characterId, front, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        public void ShowBookCardOverlay(int cardId, bool front, System.Action callback)
        {
            ShowCardOverlay overlay = Instantiate<ShowCardOverlay>(_showCardOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.InitializeForBookCard(cardId, front, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// FlipCardOverlay with true as its second argument, the same overlay ShowFlipStuntOverlay
        /// configures with false.
        /// </summary>
        public void ShowFlipTalentOverlay(CharacterId characterId, bool flipToReady, System.Action callback)
        {
            FlipCardOverlay overlay = Instantiate<FlipCardOverlay>(_flipCardOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, true, flipToReady, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Same flip overlay with false as the second argument. flipToBack is forwarded in the
        /// position ShowFlipTalentOverlay uses for flipToReady.
        /// </summary>
        public void ShowFlipStuntOverlay(CharacterId characterId, bool flipToBack, System.Action callback)
        {
            FlipCardOverlay overlay = Instantiate<FlipCardOverlay>(_flipCardOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(characterId, false, flipToBack, callback);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Queues a character detail view. The stunt flag is copied now; only the CanUseStunt
        /// setter updates it later, and only while this dialog is current.
        /// </summary>
        public void ShowCharacterDetailDialog(CharacterId characterId)
        {
            CharacterDetailDialog overlay = Instantiate<CharacterDetailDialog>(_characterDetailDialog);
            overlay.transform.SetParent(_overlayContainer, false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(overlay.transform as RectTransform);
            // EnableStunt and CharacterId are set through properties after layout instead of
            // through an Initialize call.
            overlay.EnableStunt = CanUseStunt;
            overlay.CharacterId = characterId;
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Convenience overload with no close action.
        /// </summary>
        public void ShowShowdownOverlay()
        {
            ShowShowdownOverlay(null);
        }

        /// <summary>
        /// CanStartShowdown is copied before Initialize runs, and CloseAction is set afterwards.
        /// </summary>
        public void ShowShowdownOverlay(System.Action onClose)
        {
            UnityEngine.Debug.Log("ShowShowdownOverlay");
            ShowdownOverlay overlay = Instantiate<ShowdownOverlay>(_showdownOverlay);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.CanStartShowdown = CanStartShowdown;
            overlay.Initialize();
            overlay.CloseAction = onClose;
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Asks the local active player to confirm starting the showdown. It does nothing unless
        /// the active player is local and the game is in progress.
        /// </summary>
        public void ShowShowdownConfirmDialog()
        {
            UnityEngine.Debug.Log("ShowShowdownConfirmDialog");
            GameState gameState = Session.Instance.GameState;
            // Checked again inside the confirm callback, because the dialog may sit in the queue
            // and the state can change before the button is pressed.
            if (!Session.Instance.ActivePlayerIsLocal || !gameState.InProgress)
                return;
            string body = LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Warning") + " ";
            string status;
            // The body is the warning, a space, then game-type text. The ready button reads Plural
            // only in hotseat games and Singular in solitaire and network games.
            if (gameState.GameType == GameType.Solitaire) {
                body += LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Solitaire");
                status = LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Ready-Singular");
            } else if (gameState.GameType == GameType.Hotseat) {
                body += LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Hotseat");
                status = LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Ready-Plural");
            } else {
                body += LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Network");
                status = LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Ready-Singular");  
            }
            // The first button is labelled with the unready text and has a null callback. The
            // second button is labelled with the ready status and runs the start logic.
            ShowTextDialog(LocalizationManager.GetString(StringDomain.UI, "Showdown-Start-Showdown"),
                body,
                LocalizationManager.GetString(StringDomain.UI, "Showdown-Verify-Unready"), null,
                status, () => {
                    if (!Session.Instance.ActivePlayerIsLocal || !gameState.InProgress)
                        return;
                    // Local games broadcast StartShowdown straight away; other games first check
                    // whether anyone could still act.
                    if (gameState.IsLocalGame) {
                        Session.Instance.Bridge.BroadcastMessage(new Net.Payload.StartShowdown());
                    } else {
                        // Per-player flags indexed by player: whether a stunt is still unused, and
                        // whether that player's first character holds any cards.
                        bool[] optionAvailable = new bool[gameState.NumberOfPlayers];
                        bool[] cardAvailable = new bool[gameState.NumberOfPlayers];
                        bool needPoll = false;
                        for (int idx = 0; idx < gameState.NumberOfPlayers; ++idx) {
                            // Character 0's stunt always counts. Character 1's stunt counts only
                            // when there are exactly two players.
                            bool option = !gameState.Players[idx].Characters[0].StuntUsed;
                            if (gameState.NumberOfPlayers == 2)
                                option |= !gameState.Players[idx].Characters[1].StuntUsed;
                            optionAvailable[idx] = option;
                            cardAvailable[idx] = gameState.GetHandForCharacterId(gameState.GetCharacterId(idx, 0)).Count > 0;
                            // A poll is needed only if some non-active player still has an unused
                            // stunt or cards in hand.
                            needPoll |= idx != gameState.ActivePlayerIdx && (option || cardAvailable[idx]);
                        }
                        // Starts at once if the active player has no fate, stunt or cards left, or
                        // if nobody else needs asking. For example, with AvailableFate 2 and
                        // another player holding cards, the branch fails and a PollEnterShowdown
                        // is broadcast instead.
                        if (((gameState.AvailableFate == 0 && !optionAvailable[gameState.ActivePlayerIdx] && !cardAvailable[gameState.ActivePlayerIdx]) || !needPoll)) {
                            UnityEngine.Debug.LogFormat("Entering showdown: available fate {0} local stunt {1} local cards {2} other cards {3}", gameState.AvailableFate, optionAvailable[gameState.ActivePlayerIdx], cardAvailable[gameState.ActivePlayerIdx], needPoll);
                            Session.Instance.Bridge.BroadcastMessage(new Net.Payload.StartShowdown());
                        } else {
                            Session.Instance.Bridge.BroadcastMessage(new Net.Payload.PollEnterShowdown());
                            UnityEngine.Debug.LogWarning("Need to poll other players");
                        }                        
                    }
                });
        }

        /// <summary>
        /// Queues the poll dialog; done is forwarded to it.
        /// </summary>
        public void ShowShowdownPoll(string title, string body, System.Action done)
        {
            ShowdownPollDialog dialog = Instantiate(_showdownPollDialog, _overlayContainer, false);
            dialog.Initialize(title, body, done);
            _overlayQueue.Enqueue(dialog);
            CheckQueue();
        }

        /// <summary>
        /// Delivers a player's answer to the poll dialog. If no poll is on screen, every queued
        /// poll dialog receives it, so answers that arrive early are not lost.
        /// </summary>
        public void SetShowdownPollResponse(int playerIdx, bool response)
        {
            if (_currentOverlay is ShowdownPollDialog) {
                (_currentOverlay as ShowdownPollDialog).SetPlayerResponse(playerIdx, response);
            } else {
                // Enumerating the queue does not change its order or contents.
                foreach (Overlay overlay in _overlayQueue) {
                    if (overlay is ShowdownPollDialog) {
                        (overlay as ShowdownPollDialog).SetPlayerResponse(playerIdx, response);
                    }
                }
            }
        }

        /// <summary>
        /// Announces a showdown commitment for one book card, passing the roll and target to the
        /// dialog.
        /// </summary>
        public void ShowShowdownRollDialog(ShowdownOption option, List<int> roll, int targetId, int damage, System.Action callback)
        {
            AppManager appMgr = AppManager.Instance;
            BookDeck deck = Session.Instance.GameState.BookDeck;
            ShowdownRollDialog dialog = Instantiate(_showdownRollDialog, _overlayContainer, false);
            TargetType type = deck.Cards[targetId].Type;
            string title = LocalizationManager.GetString(StringDomain.UI, "Showdown-Announcement-Title");
            string bodyTemplate = LocalizationManager.GetString(StringDomain.UI, "Showdown-Announcement");
            string targetName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Card-" + targetId + "-Title"));
            // Foe targets report hits and all other target types report clues, matching how
            // ShowMoveDamageDialog labels cards.
            string damageString = type == TargetType.Foe ? string.Format(appMgr.HitsReportTemplate, damage) : string.Format(appMgr.CluesReportTemplate, damage);
            //                          Commit {0} fate and {1} to attack/investigate {3} for {2}
            string body = string.Format(bodyTemplate, string.Format(appMgr.FateReportTemplate, option.FPs), option.BaseVal + " " + Util.GetDieChar(option.Dice), damageString, targetName);
            dialog.Initialize(roll, targetId, title, body, callback);
            _overlayQueue.Enqueue(dialog);
            CheckQueue();
        }
        public void ShowBookDiscards()
        {
        }

        public void ShowSolvedCases()
        {
        }
        #endregion [Public Methods]

        /// <summary>
        /// Confirms a stunt before it is used. The body is built from the stunt title of
        /// characterId, while actorId goes to the dialog.
        /// </summary>
        public void ShowConfirmStuntDialog(CharacterId actorId, CharacterId characterId, System.Action onConfirm)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
            string stuntName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Stunt-Title"));
            string bodyTemplate = LocalizationManager.GetString(StringDomain.UI, "Play-Confirm-Stunt");
            string body = string.Format(bodyTemplate, stuntName);
            ConfirmActionDialog overlay = Instantiate<ConfirmActionDialog>(_actionConfirmationDialog);
            overlay.transform.SetParent(_overlayContainer, false);
            // ToggleConfirmStunt is passed as the dialog's toggle handler, so the choice is
            // written to the options and saved as soon as it changes.
            overlay.Initialize(actorId, body, onConfirm, ToggleConfirmStunt);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Persists whether stunt confirmations should be shown; it is called by the confirm
        /// dialog's toggle.
        /// </summary>
        public void ToggleConfirmStunt(bool value)
        {
            AppManager.Instance.Options.ConfirmStunt = value;
            AppManager.Instance.SaveOptions();
        }

        /// <summary>
        /// Confirms a discard and shows its fate cost in the body.
        /// </summary>
        public void ShowConfirmDiscardDialog(CharacterId actorId, CharacterId deckId, int cardId, System.Action onConfirm)
        {
            AppManager appMgr = AppManager.Instance;
            CharacterDeck deck = StaticData.CharacterDecks[(int)deckId];
            string cardName = string.Format(appMgr.CardNameReportTemplate, LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Card-" + cardId + "-Title"));
            string template = LocalizationManager.GetString(StringDomain.UI, "Play-Discard-Are-You-Sure");
            ActionCard card = deck.Cards[cardId];
            // Fee text is the card's FPs value, followed by a space and a die glyph from
            // Util.GetDieChar only when FPDice is above zero. A card with FPDice 0 shows just the
            // number.
            string feeString = card.FPs.ToString();
            if (card.FPDice > 0)
                feeString += " " + Util.GetDieChar(deck.Cards[cardId].FPDice);
            string body = string.Format(template, cardName, feeString);
            ConfirmActionDialog overlay = Instantiate<ConfirmActionDialog>(_actionConfirmationDialog);
            overlay.transform.SetParent(_overlayContainer, false);
            overlay.Initialize(actorId, body, onConfirm, ToggleConfirmDiscard);
            _overlayQueue.Enqueue(overlay);
            CheckQueue();
        }

        /// <summary>
        /// Persists whether discard confirmations should be shown.
        /// </summary>
        public void ToggleConfirmDiscard(bool value)
        {
            AppManager.Instance.Options.ConfirmDiscard = value;
            AppManager.Instance.SaveOptions();
        }

        #region [Private Methods]

        /// <summary>
        /// Pops an overlay in and plays its sound. CheckQueue calls it only after setting
        /// _currentOverlay, and it must be balanced by exactly one HideOverlay, because it takes a
        /// ViewSequencer lock.
        /// </summary>
        public void ShowOverlay(Overlay overlay)
        {
            // The lock name includes the GameObject name, so each lock identifies which overlay
            // took it.
            ViewSequencer.Instance.LockState("Overlay " + overlay.gameObject.name);
            CanvasGroup group = overlay.GetComponent<CanvasGroup>();
            overlay.transform.localScale = OverlayMinScale;
            // Clears tweens left on the instance before the pop-in starts.
            LeanTween.cancel(overlay.gameObject);
            // Zero-duration tween that snaps the group to transparent, so the fade always starts
            // from 0.
            LeanTween.alphaCanvas(group, 0.0f, 0.0f);
            LeanTween.alphaCanvas(group, 1.0f, OverlayPopTime).setDelay(0).setEase(LeanTweenType.easeOutCirc);
            LeanTween.scale(overlay.gameObject, Vector3.one, OverlayPopTime).setEase(LeanTweenType.easeOutCirc);
            // OnShow is scheduled on the overlay's own GameObject, so a HideOverlay before 0.3 s
            // cancels it and splash timers never start for an overlay that is already gone.
            if (overlay.OnShow != null) {
                LeanTween.delayedCall(overlay.gameObject, OverlayPopTime, overlay.OnShow);
            }
            // FxSound.None means no custom sound was set, and the standard UI pop plays instead.
            FxSound sound = overlay.OverrideSound;
            if (sound == FxSound.None) {
                SoundLibrary.Instance.PlayUiSound(UiSound.Pop);
            } else {
                SoundLibrary.Instance.PlayFxSound(sound);
            }
        }

        /// <summary>
        /// Fades and shrinks the overlay, destroys it after the fade, then advances the queue and
        /// releases the lock that ShowOverlay took.
        /// </summary>
        public void HideOverlay(Overlay overlay)
        {
            CanvasGroup group = overlay.GetComponent<CanvasGroup>();
            // Input is blocked at once so buttons cannot fire again during the 0.3 s fade.
            group.interactable = false;
            // Cancelling here also drops any pending OnShow or splash timer bound to this
            // GameObject.
            LeanTween.cancel(overlay.gameObject);
            LeanTween.alphaCanvas(group, 0, OverlayPopTime).setEase(LeanTweenType.easeInCirc);
            LeanTween.scale(overlay.gameObject, OverlayMinScale, OverlayPopTime).setEase(LeanTweenType.easeInCirc);
            // This delay is not bound to the overlay, so the cancel above cannot stop it. It runs
            // 0.01 s after the fade ends.
            LeanTween.delayedCall(OverlayPopTime + 0.01f, () => {
                // Unity's overloaded bool check skips Destroy if the object was already destroyed.
                if (overlay) {
                    Destroy(overlay.gameObject);
                }
            });
            // The slot is cleared before CheckQueue, which can then show the next overlay. The
            // next overlay's lock is taken before this one's lock is released.
            _currentOverlay = null;
            CheckQueue();
            ViewSequencer.Instance.UnlockState();
        }

        /// <summary>
        /// Shows the next queued overlay when the slot is free, then syncs the cover with whether
        /// anything is on screen.
        /// </summary>
        private void CheckQueue()
        {
            // If something is currently being displayed, wait
            if (_currentOverlay != null)
                return;
            if (_overlayQueue.Count > 0) {
                _currentOverlay = _overlayQueue.Dequeue();
                ShowOverlay(_currentOverlay);
            }
            // Hides the cover only when the queue was empty, and shows it only if it is not
            // already up, so back-to-back overlays keep one continuous cover.
            if (_currentOverlay == null && _coverDisplayed) {
                HideCover();
            } else if (_currentOverlay != null && !_coverDisplayed) {
                ShowCover();
            }
        }

        /// <summary>
        /// Activates the cover and fades it from 0 to CoverAlpha over 0.3 s, restarting any fade
        /// already in progress.
        /// </summary>
        private void ShowCover()
        {
            RectTransform rt = _cover.transform as RectTransform;
            _cover.gameObject.SetActive(true);
            LeanTween.cancel(_cover.gameObject);
            // Snaps alpha to 0 first, so the fade-in starts from transparent even when a fade-out
            // was halfway done.
            LeanTween.alpha(rt, 0.0f, 0.0f);
            LeanTween.alpha(rt, CoverAlpha, OverlayPopTime).setDelay(0);
            _coverDisplayed = true;
        }

        /// <summary>
        /// Fades the cover to transparent and deactivates it when the fade ends.
        /// </summary>
        private void HideCover()
        {
            RectTransform rt = _cover.transform as RectTransform;
            LeanTween.cancel(_cover.gameObject);
            // A ShowCover during this fade cancels the tween, and with it the deactivation, so the
            // cover stays active.
            LeanTween.alpha(rt, 0, OverlayPopTime)
            .setOnComplete(() => { _cover.gameObject.SetActive(false); });
            // The flag is cleared at once rather than on completion, so CheckQueue sees the cover
            // as hidden while it is still fading out.
            _coverDisplayed = false;
        }
        #endregion [Private Methods]
    }
}
