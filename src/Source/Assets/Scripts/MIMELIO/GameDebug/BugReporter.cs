/*
 * Gathers a debugging snapshot of the running game and either posts it to the game server or
 * writes it to a JSON file. Awake registers the single instance and hooks Unity's log stream so
 * every log line accumulates in _errorLog. GenerateReport fills BugReportData from application and
 * device info, the view lock state, SequencerObserver's recorded sequencer data, the session and
 * game state, a serialized save string, the game log and options, then converts it with
 * JsonUtility. Report generation reads several other singletons, so those must exist when
 * TransmitReport or ExportReport runs.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using MIMELIO.Flow;
using MIMELIO.TutorialScreen;
using MIMELIO.Serialization;
using MIMELIO.Net.ServerComm;

namespace MIMELIO.GameDebug
{
    public class BugReporter : MonoBehaviour
    {
        [Serializable]
        public class BugReportData 
        {
            public string Description;
            public string Version;
            public string Platform = string.Empty;
            public string DeviceModel = string.Empty;
            public string OSVersion = string.Empty;
            public string Contact = string.Empty;
            public string Social = string.Empty;
            public string User = string.Empty;
            public bool Fullscreen;
            public string Resolution;
            public int ViewLocks;
            public string[] LockReasons;
            public SequencerObserver.SequencerData PlayState;
            public SequencerObserver.SequencerData ViewState;
            public List<string> Messages;
            public SessionInfo SessionInfo = new SessionInfo();
            public GameState Game;
            public int TutorialStep = -1;
            public List<string> ActiveTutorialElements = new List<string>();
            public List<string> GameLog;
            public List<string> ErrorLog;
            public string SavedState;
            public Options Options;
        }

        [Serializable]
        public class SessionInfo
        {
            public bool ActivePlayerIsLocal;
            public int CurrentLocalPlayerIdx = -1;
            public int CurrentLocalCharacterIdx = -1;
            public CharacterId CurrentLocalCharacterId = CharacterId.Undefined;
        }

        public static BugReporter Instance
        {
            get; private set;
        }

        /// <summary>
        /// 200 is only the starting capacity; entries are appended and never removed here, and the
        /// report receives this same list rather than a copy.
        /// </summary>
        private List<string> _errorLog = new List<string>(200);

        private void Awake()
        {
            // A second instance logs an error but still takes over Instance.
            if (Instance != null)
            {
                Debug.LogError("Multiple BugReporter instances detected!");
            }

            Instance = this;
            Application.logMessageReceived += LogCallback;
        }

        private void OnDestroy()
        {
            // Clears Instance only while it still points here, so destroying a duplicate leaves
            // the active one registered.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void LogCallback(string condition, string stackTrace, LogType messageType)
        {
            switch (messageType)
            {
                case LogType.Error:
                case LogType.Warning:
                case LogType.Log:
                    // Ordinary messages become one "Type: message" line.
                    _errorLog.Add(string.Format("{0}: {1}", messageType.ToString(), condition));
                    break;
                case LogType.Assert:
                case LogType.Exception:
                    // Asserts and exceptions add the stack trace as a separate entry after the
                    // message line.
                    _errorLog.Add(string.Format("{0}: {1}", messageType.ToString(), condition));
                    _errorLog.Add(stackTrace);
                    break;
            }
        }

        private string GenerateReport(string description, string contactInfo)
        {
            var data = new BugReportData();
            data.Description = description;
            data.Version = Application.version;
            data.Platform = Application.platform.ToString();
            data.DeviceModel = SystemInfo.deviceModel;
            data.OSVersion = SystemInfo.operatingSystem;
            data.Contact = contactInfo;
            // Empty when no social platform is active or it has no local user; otherwise "platform
            // type: user name (user id)".
            data.Social = Social.Active != null && Social.Active.localUser != null ? string.Format("{0}: {1} ({2})", Social.Active.GetType(), Social.Active.localUser.userName, Social.Active.localUser.id) : string.Empty;
            data.User = GameServer.Instance.Username;
            data.Fullscreen = Screen.fullScreen;
            data.Resolution = Screen.currentResolution.ToString();
            data.ViewLocks = ViewSequencer.Instance.CurrentState.Lockers;
            data.LockReasons = ViewSequencer.Instance.CurrentState.LockReasons.ToArray();
            data.PlayState = SequencerObserver.Instance.PlaySequencerState;
            data.ViewState = SequencerObserver.Instance.ViewSequencerState;
            data.Messages = SequencerObserver.Instance.Messages;
            var session = Session.Instance;
            data.Game = session.GameState;
            data.SessionInfo.ActivePlayerIsLocal = session.ActivePlayerIsLocal;
            data.SessionInfo.CurrentLocalCharacterId = session.CurrentLocalCharacterId;
            data.SessionInfo.CurrentLocalCharacterIdx = session.CurrentLocalCharacterIdx;
            data.SessionInfo.CurrentLocalPlayerIdx = session.CurrentLocalPlayerIdx;
            // SavedState holds the string from GameSerializer.WriteString, alongside the GameState
            // object placed in Game.
            data.SavedState = GameSerializer.WriteString();
            data.GameLog = GameLog.Instance.Messages;
            data.ErrorLog = _errorLog;
            data.Options = AppManager.Instance.Options;

            // Without a TutorialManager the tutorial fields keep their defaults of -1 and an empty
            // list.
            if( TutorialManager.Exists )
            {
                var mgr = TutorialManager.Instance;
                data.TutorialStep = mgr.TutorialStep;
                data.ActiveTutorialElements = mgr.ActiveTutorialElements;
            }

            // JsonUtility writes the public fields of the [Serializable] classes, including the
            // nested SessionInfo and sequencer data.
            return JsonUtility.ToJson(data);
        }

        public void TransmitReport(string whatHappened, string contactInfo)
        {
            var report = GenerateReport(whatHappened, contactInfo);
            // The report is the request body; OnWebRequestCompleted receives the finished
            // UnityWebRequest.
            GameServer.Instance.PostRequest("/bug_report/1", report, OnWebRequestCompleted);
        }

        /// <summary>
        /// Callback for when REST request finishes with response
        /// </summary>
        /// <param name="webReq"></param>
        private void OnWebRequestCompleted(UnityWebRequest webReq)
        {
            if (webReq.isDone && !webReq.isHttpError && !webReq.isNetworkError)
            {
                // success request came with data
                if (webReq.responseCode >= 200 && webReq.responseCode <= 299)
                {
                    return;
                }
            }
        }

        public void ExportReport()
        {
            // Exported reports carry empty description and contact fields.
            var report = GenerateReport(string.Empty, string.Empty);
            // Named from the UTC time; hh is the 12-hour clock with no AM/PM marker.
            var fileName = string.Format("bug_{0:yyyy-MM-dd-hh-mm-ss}.json", DateTime.Now.ToUniversalTime());
            // WriteAllText replaces any file with the same name.
            File.WriteAllText(Application.persistentDataPath + '/' + fileName, report);
        }

    }
}
