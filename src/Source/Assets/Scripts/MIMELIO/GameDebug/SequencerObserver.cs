/*
 * Records what the play and view sequencers are doing, and which cards sit in each board row, in
 * inspector-visible fields that BugReporter copies into reports. Start subscribes to network
 * messages on the session bridge and to state-start events from both sequencers, and the callbacks
 * append entries to pending lists. Each Update moves those pending entries into the history lists,
 * rebuilds the queue and stack name lists, and refreshes the row card titles from the game state.
 * OnDisable removes the same subscriptions.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Flow;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.GameDebug
{
    public class SequencerObserver : MonoBehaviour
    {
        [Serializable]
        public class SequencerData
        {
            public string ActiveState = string.Empty;
            public List<string> Queue = new List<string>(16);
            public List<string> Stack = new List<string>(16);
            /// <summary>
            /// 16384 is only the initial capacity; Update keeps appending, so the history grows for
            /// the whole session.
            /// </summary>
            public List<string> History = new List<string>(16384);
        }

        public static SequencerObserver Instance
        {
            get; private set;
        }

        #region Exposed in editor
        /// <summary>
        /// Six slots per row; Update indexes LowerRowCards with the same i as UpperRowCards, so it
        /// must be at least as long.
        /// </summary>
        [SerializeField]
        public string[] UpperRowCards = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        [SerializeField]
        public string[] LowerRowCards = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        [SerializeField, Space]
        public SequencerData PlaySequencerState = new SequencerData();
        [SerializeField, Space]
        public SequencerData ViewSequencerState = new SequencerData();
        [SerializeField, Space]
        public List<string> Messages = new List<string>(16384);
        /// <summary>
        /// Pending entries from the state callbacks, moved into the histories and cleared on the
        /// next Update.
        /// </summary>
        [SerializeField]
        private List<string> _views = new List<string>();
        [SerializeField]
        private List<string> _plays = new List<string>();
        #endregion

        /// <summary>
        /// Becomes true once any row slot shows a title and is never reset here; it turns on the
        /// empty-slot check in Update.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Stored so OnDisable removes the very delegate that Start added.
        /// </summary>
        private Action<IPayload> _messageObserver;

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Multiple SequencerObserver instances detected!");
            }

            Instance = this;
        }

        /// <summary>
        /// Runs after every Awake, so Session, its Bridge and both sequencer instances must exist
        /// by then.
        /// </summary>
        private void Start()
        {
            _messageObserver = OnMessage;
            Session.Instance.Bridge.AddObserver(_messageObserver);
            PlaySequencer.Instance.AddObserver(OnPlayStateStarted);
            ViewSequencer.Instance.AddObserver(OnViewStateStarted);
        }

        /// <summary>
        /// Each target is checked for null so teardown still works when those objects are already
        /// destroyed.
        /// </summary>
        private void OnDisable()
        {
            var viewSequencer = ViewSequencer.Instance;
            if (viewSequencer != null)
            {
                viewSequencer.RemoveObserver(OnViewStateStarted);
            }

            var playSequencer = PlaySequencer.Instance;
            if (playSequencer != null)
            {
                playSequencer.RemoveObserver(OnPlayStateStarted);
            }

            var session = Session.Instance;
            if (session != null)
            {
                var bridge = session.Bridge;
                if (bridge != null)
                {
                    bridge.RemoveObserver(_messageObserver);
                }
            }
        }

        private void Update()
        {
            var playSequencer = PlaySequencer.Instance;
            var viewSequencer = ViewSequencer.Instance;
            // Skips the whole frame, rows included, while either sequencer is missing.
            if (playSequencer == null || viewSequencer == null)
            {
                return;
            }

            for (var i = 0; i < _plays.Count; i++)
            {
                PlaySequencerState.History.Add(_plays[i]);
            }

            // Cleared after copying, so each name enters the history once.
            _plays.Clear();

            var playQueue = playSequencer.CurrentQueue;
            // Rebuilt each frame, so it shows only the current contents.
            PlaySequencerState.Queue.Clear();
            foreach (var node in playQueue)
            {
                PlaySequencerState.Queue.Add(node.StateName);
            }

            var playStack = playSequencer.CurrentStack;
            PlaySequencerState.Stack.Clear();
            foreach (var node in playStack)
            {
                PlaySequencerState.Stack.Add(node.StateName);
            }

            for (var i = 0; i < _views.Count; i++)
            {
                ViewSequencerState.History.Add(_views[i]);
            }

            _views.Clear();

            var viewQueue = viewSequencer.CurrentQueue;
            ViewSequencerState.Queue.Clear();
            foreach (var node in viewQueue)
            {
                ViewSequencerState.Queue.Add(node.StateName);
            }

            var viewStack = viewSequencer.CurrentStack;
            ViewSequencerState.Stack.Clear();
            foreach (var node in viewStack)
            {
                ViewSequencerState.Stack.Add(node.StateName);
            }

            var game = Session.Instance.GameState;

            var gameInProgress = false;

            for (var i = 0; i < UpperRowCards.Length; i++)
            {
                var targetState = game.GetTargetState(TargetRow.Upper, i);
                // Flags a slot that was empty on the previous frame but now holds a target, once a
                // game has been seen; for example, an empty slot 2 that gains a target logs one
                // error before its title is filled in.
                if (_isInitialized && string.IsNullOrEmpty(UpperRowCards[i]) && targetState != null)
                {
                    Debug.LogErrorFormat("Card in upper row slot {0} is suddenly not empty.", i);
                }

                // Title key example: a deck StringKey of Book1 and CardId 7 give
                // Book1-Card-7-Title.
                UpperRowCards[i] = targetState != null ? LocalizationManager.GetString(StringDomain.BookDeck, game.BookDeck.StringKey + "-Card-" + targetState.CardId + "-Title") : string.Empty;
                // A target whose title string is empty still counts as an empty slot here.
                gameInProgress |= !string.IsNullOrEmpty(UpperRowCards[i]);

                targetState = game.GetTargetState(TargetRow.Lower, i);
                if (_isInitialized && string.IsNullOrEmpty(LowerRowCards[i]) && targetState != null)
                {
                    Debug.LogErrorFormat("Card in lower row slot {0} is suddenly not empty.", i);
                }

                LowerRowCards[i] = targetState != null ? LocalizationManager.GetString(StringDomain.BookDeck, game.BookDeck.StringKey + "-Card-" + targetState.CardId + "-Title") : string.Empty;
                gameInProgress |= !string.IsNullOrEmpty(LowerRowCards[i]);
            }

            // OR-assignment keeps the flag set once it is true.
            _isInitialized |= gameInProgress;
        }

        private void OnMessage(IPayload message)
        {
            Messages.Add(message.MessageId.ToString());
        }

        private void OnViewStateStarted(string stateName, string extra)
        {
            // Example: state Draw with extra 2 becomes "Draw: 2"; a null or empty extra leaves
            // just the state name.
            _views.Add(stateName + (string.IsNullOrEmpty(extra) ? string.Empty : ": " + extra));
            // ActiveState changes at once, while the history entry waits for the next Update.
            ViewSequencerState.ActiveState = stateName;
        }

        private void OnPlayStateStarted(string stateName, string extra)
        {
            _plays.Add(stateName + (string.IsNullOrEmpty(extra) ? string.Empty : ": " + extra));
            PlaySequencerState.ActiveState = stateName;
        }
    }
}
