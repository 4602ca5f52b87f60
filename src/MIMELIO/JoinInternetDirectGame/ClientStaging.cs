/*
 * Runs the joining client's side of an internet direct game lobby: it connects to a host through
 * the shared InetDirectClient singleton, then tracks joins, character picks, readiness and the
 * game start. Callbacks from the network thread only enqueue NetworkEvent records. Update drains
 * that queue on the Unity main thread and routes each record to a handler that changes local
 * state, updates the Session and raises the public UnityEvents. Connect attaches the network
 * handlers, and the failure, disconnect, cancel, termination and game-start paths detach some or
 * all of them again. After authentication a Join message is sent, and the server's reply decides
 * whether the client goes on as a player, as a spectator, or fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using UnityEngine;
using UnityEngine.Events;

namespace MIMELIO.JoinInternetDirectGame {
  internal class ClientStaging : MonoBehaviour {
    public class ConnectFailedEvent : UnityEvent<string> { }
    public class DisconnectedEvent : UnityEvent { }
    /// <summary>
    /// Arguments are player index, character slot and chosen character, in the order
    /// HandlePlayerSelectedCharacter passes them.
    /// </summary>
    public class RemotePlayerSelectedCharacterEvent : UnityEvent<int, int, CharacterId> { }
    public class RemotePlayerSelectedCharacterVariantsEvent : UnityEvent<int, int, CharacterId, List<int>> { }
    /// <summary>
    /// Arguments are the local player's index from JoinSuccess and the Session's game state after
    /// it was initialized from the message.
    /// </summary>
    public class JoinedGameEvent : UnityEvent<int, GameState> { }
    /// <summary>
    /// Arguments are the joining player's index and name.
    /// </summary>
    public class RemotePlayerJoinedGameEvent : UnityEvent<int, string> { }
    public class RemotePlayerCanceledJoinGameEvent : UnityEvent<int> { }
    public class RemotePlayerReadyToStartEvent : UnityEvent<int> { }
    public class RemotePlayerCancelReadyToStartEvent : UnityEvent<int> { }
    public class JoinedAsSpectatorEvent : UnityEvent<GameState> { }
    public class SpectatorJoinedEvent : UnityEvent<string> { }
    public class SpectatorLeftEvent : UnityEvent<string> { }
    public class StartGameEvent : UnityEvent { }

    // Notification sent to client staging in Unity event thread.
    private class NetworkEvent {
      public enum MessageType {
        ConnectFailed,
        Authenticated,
        AuthenticationFailed,
        Disconnected,
        Receive
      };

      public MessageType MsgType;
      // Data depends on MsgType.
      // ConnectFailed, AuthenticationFailed: failure reason string.
      // Disconnected: null.
      // Receive: net message.
      public object Data;
    };

    /// <summary>
    /// Unity does not serialize these public event fields, so listeners have to be added from code.
    /// Every Invoke below runs in a handler that Update dispatches, so listeners always run on the
    /// main thread.
    /// </summary>
    [NonSerialized]
    public ConnectFailedEvent OnConnectFailed = new ConnectFailedEvent();
    [NonSerialized]
    public DisconnectedEvent OnDisconnected = new DisconnectedEvent();

    [NonSerialized]
    public RemotePlayerSelectedCharacterEvent OnRemotePlayerSelectedCharacter =
        new RemotePlayerSelectedCharacterEvent();
    [NonSerialized]
    public RemotePlayerSelectedCharacterVariantsEvent OnRemotePlayerSelectedCharacterVariants =
        new RemotePlayerSelectedCharacterVariantsEvent();
    [NonSerialized]
    public JoinedGameEvent OnJoinedGame = new JoinedGameEvent();
    [NonSerialized]
    public RemotePlayerJoinedGameEvent OnRemotePlayerJoinedGame = new RemotePlayerJoinedGameEvent();
    [NonSerialized]
    public RemotePlayerCanceledJoinGameEvent OnRemotePlayerCanceledJoinGame =
        new RemotePlayerCanceledJoinGameEvent();
    [NonSerialized]
    public RemotePlayerReadyToStartEvent OnRemotePlayerReadyToStart =
        new RemotePlayerReadyToStartEvent();
    [NonSerialized]
    public RemotePlayerCancelReadyToStartEvent OnRemotePlayerCancelReadyToStart =
        new RemotePlayerCancelReadyToStartEvent();

    [NonSerialized]
    public JoinedAsSpectatorEvent OnJoinedAsSpectator = new JoinedAsSpectatorEvent();
    [NonSerialized]
    public SpectatorJoinedEvent OnSpectatorJoinedGame = new SpectatorJoinedEvent();
    [NonSerialized]
    public SpectatorLeftEvent OnSpectatorLeftGame = new SpectatorLeftEvent();

    [NonSerialized]
    public StartGameEvent OnStartGame = new StartGameEvent();

    /// <summary>
    /// True only after OnAuthenticatedEvent runs. IsConnecting covers the span from Connect to the
    /// first outcome. Connect refuses to start while either one is set.
    /// </summary>
    public bool IsConnected { get; private set; }
    public bool IsConnecting { get; private set; }
    /// <summary>
    /// Set from JoinSuccess, or set to -1 by SpectatorJoinSuccess. It is handed to the Session when
    /// the game starts.
    /// </summary>
    int _currentPlayerIdx = 0;
    bool _spectator = false;

    /// <summary>
    /// The network-thread callbacks enqueue into this queue while Update dequeues on the main
    /// thread. ConcurrentQueue lets both sides use it without extra locking.
    /// </summary>
    ConcurrentQueue<NetworkEvent> _netEvents = new ConcurrentQueue<NetworkEvent>();

    // Maintain our own list of player names.
    string[] _playerNames = new string[Constants.MaxPlayers];
    /// <summary>
    /// Indexed by player index and filled by JoinSuccess for the local slot and by PlayerJoinedGame
    /// for others. Entries stay null until then.
    /// </summary>
    bool[][] _characterPermissions = new bool[Constants.MaxPlayers][];
    /// <summary>
    /// Kept from Connect until authentication succeeds, then sent inside the Join message rather
    /// than with ConnectToHost.
    /// </summary>
    string _password = string.Empty;

    /// <summary>
    /// Resets both flags but does not touch any network handler subscriptions. OnDisable only
    /// removes the log hook.
    /// </summary>
    void OnEnable() {
      InetDirectClient.Instance.Log += GameLog.NetworkLog;

      IsConnected = false;
      IsConnecting = false;
    }

    void Start() {
    }

    void Update() {
      NetworkEvent e;

      int processedCnt = 0;
      // The count is taken once, so events the network thread adds during the loop wait for the
      // next frame. For example, with 3 queued at the start and 2 added while they run, 3 are
      // handled now and 2 next frame.
      int queueCnt = _netEvents.Count;
      while (processedCnt < queueCnt && _netEvents.TryDequeue(out e)) {
        ++processedCnt;
        switch (e.MsgType) {
          case NetworkEvent.MessageType.Receive:
            OnReceiveMessageEvent(e.Data as NetMessage);
            break;

          case NetworkEvent.MessageType.Disconnected:
            OnDisconnectedEvent();
            break;

          case NetworkEvent.MessageType.Authenticated:
            OnAuthenticatedEvent();
            break;

          case NetworkEvent.MessageType.AuthenticationFailed:
            OnAuthenticationFailedEvent(e.Data as string);
            break;

          case NetworkEvent.MessageType.ConnectFailed:
            OnConnectFailedEvent(e.Data as string);
            break;
        }
      }
    }

    void OnDisable() {
      InetDirectClient.Instance.Log -= GameLog.NetworkLog;
    }

    // Connects to external host.
    // IsConnecting is set true.
    // When connection is successful or authentication is successful, OnAuthenticated event is received.
    // When authentication is not successful, OnAuthenticationFailed event is received.
    // When connect fails, OnConnectFailed event is received.
    public void Connect(
        string hostAddress, int port, string password, string playerName, bool spectator) {
      // Ignoring a second call here keeps the handlers from being attached twice.
      if (IsConnected || IsConnecting) {
        Debug.LogFormat("Already {0}.", IsConnected ? "connected" : "connecting");
        return;
      }

      IsConnecting = true;
      _password = password;
      _spectator = spectator;

      // The handlers are attached before ConnectToHost starts, so every outcome the attempt
      // reports reaches the queue.
      InetDirectClient.Instance.OnConnectFailed += OnInetConnectFailed;
      InetDirectClient.Instance.OnAuthenticated += OnAuthenticated;
      InetDirectClient.Instance.OnAuthenticationFailed += OnAuthenticationFailed;
      InetDirectClient.Instance.OnReceiveFromServer += OnReceiveMessage;
      InetDirectClient.Instance.OnDisconnected += OnInetDisconnected;

      InetDirectClient.Instance.ConnectToHost(hostAddress, port, playerName);
    }

    // Cancels Connect procedure.
    // Must be connecting.
    public void CancelConnect() {

      // Does nothing unless connecting. Because all five handlers are removed before Disconnect,
      // no further outcome from this attempt is queued, but records already in the queue are still
      // dispatched by Update.
      if (IsConnecting) {
        InetDirectClient.Instance.OnConnectFailed -= OnInetConnectFailed;
        InetDirectClient.Instance.OnAuthenticated -= OnAuthenticated;
        InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;
        InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;
        InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;

        InetDirectClient.Instance.Disconnect();
        IsConnecting = false;
        IsConnected = false;
      }
    }

    // Disconnects from external host.
    // Connected must be true.
    public void Disconnect() {
      // Only the disconnect and receive handlers are removed, because OnAuthenticatedEvent already
      // removed the connect and authentication ones. OnDisconnected listeners are not raised for
      // this local disconnect.
      if (IsConnected) {
        InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;
        InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;

        InetDirectClient.Instance.Disconnect();
        IsConnecting = false;
        IsConnected = false;
      }
    }

    /// <summary>
    /// Works in any state. It disconnects and removes all five handlers whatever the flags say, and
    /// removing a handler that is not attached has no effect on a C# event.
    /// </summary>
    public void TerminateConnection() {
      InetDirectClient.Instance.Disconnect();
      InetDirectClient.Instance.OnConnectFailed -= OnInetConnectFailed;
      InetDirectClient.Instance.OnAuthenticated -= OnAuthenticated;
      InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;
      InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;
      InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;

      IsConnected = false;
      IsConnecting = false;
    }

    /// <summary>
    /// Ignored unless connected. The local Session is not changed here; only
    /// HandlePlayerSelectedCharacter writes selections into the game state.
    /// </summary>
    public void SelectCharacter(int slot, CharacterId characterId) {
      if (IsConnected) {
        SelectCharacter selectCharacterMsg = new SelectCharacter(characterId, slot);
        NetMessage m = new NetMessage(
            selectCharacterMsg.MessageId, 0, 0, JsonUtility.ToJson(selectCharacterMsg));
        InetDirectClient.Instance.SendMessage(m);
      }
    }

    public void SelectCharacterVariants(int slot, CharacterId characterId, List<int> variants) {
      if (IsConnected) {
        SelectCharacterVariants selectCharacterVariantsMsg = new SelectCharacterVariants(
            characterId, slot, variants);
        NetMessage m = new NetMessage(
            selectCharacterVariantsMsg.MessageId, 0, 0, JsonUtility.ToJson(selectCharacterVariantsMsg));
        InetDirectClient.Instance.SendMessage(m);
      }
    }

    public void ReadyToStart() {
      if (IsConnected) {
        // Local player idx set on server-side.
        ReadyToStart readyToStartMsg = new ReadyToStart() { PlayerIdx = -1 };
        NetMessage m = new NetMessage(
            MessageId.ReadyToStart, 0, 0, JsonUtility.ToJson(readyToStartMsg));
        InetDirectClient.Instance.SendMessage(m);
      }
    }

    public void CancelReadyToStart() {
      if (IsConnected) {
        // Local player idx set on server-side.
        CancelReadyToStart cancelReadyToStartMsg = new CancelReadyToStart() { PlayerIdx = -1 };
        NetMessage m = new NetMessage(
            MessageId.CancelReadyToStart, 0, 0, JsonUtility.ToJson(cancelReadyToStartMsg));
        InetDirectClient.Instance.SendMessage(m);
      }
    }

    // Called when game scene starting and we should call staging clean ups.
    void GameStarting() {
      // The Session receives the player index and the names gathered so far. The three handlers
      // still attached after authentication are then removed, so staging stops reacting to network
      // traffic once the game starts.
      Session.Instance.InitializeInetDirectGuest(_currentPlayerIdx, _playerNames);
      InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;
      InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;
      InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;
    }

    /*** NetClient delegates called from network thread. ***/

    // Called from network thread.
    void OnInetConnectFailed(string reason) {
      // Queue notification to be called in Unity event thread.
      _netEvents.Enqueue(new NetworkEvent() {
        MsgType = NetworkEvent.MessageType.ConnectFailed,
        Data = reason
      });
    }

    // Called from Unity event thread.
    void OnConnectFailedEvent(string reason) {
      // The flags and all handlers are cleared before listeners run. A listener that calls Connect
      // again therefore is not refused by the IsConnecting check and does not attach handlers
      // twice.
      Debug.LogFormat("Connect failed: {0}.", reason);

      IsConnected = false;
      IsConnecting = false;
      InetDirectClient.Instance.OnConnectFailed -= OnInetConnectFailed;
      InetDirectClient.Instance.OnAuthenticated -= OnAuthenticated;
      InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;
      InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;
      InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;

      OnConnectFailed.Invoke(reason);
    }

    // Called from network thread.
    void OnAuthenticationFailed(string reason) {
      // Queue notification to be called in Unity event thread.
      _netEvents.Enqueue(new NetworkEvent() {
        MsgType = NetworkEvent.MessageType.AuthenticationFailed,
        Data = reason
      });
    }

    // Called from Unity event thread.
    void OnAuthenticationFailedEvent(string reason) {
      // Also reached from HandleJoinFailed when the host rejects the Join. Both cases reach
      // listeners through OnConnectFailed, and the connection is closed only after they have run.
      Debug.LogFormat("Authentication failed: {0}.", reason);

      IsConnected = false;
      IsConnecting = false;
      InetDirectClient.Instance.OnConnectFailed -= OnInetConnectFailed;
      InetDirectClient.Instance.OnAuthenticated -= OnAuthenticated;
      InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;
      InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;
      InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;

      OnConnectFailed.Invoke(reason);
      InetDirectClient.Instance.Disconnect();
    }

    // Called from network thread.
    void OnAuthenticated() {
      // Queue notification to be called in Unity event thread.
      _netEvents.Enqueue(new NetworkEvent() {
        MsgType = NetworkEvent.MessageType.Authenticated,
        Data = null
      });
    }

    // Called from Unity event thread.
    void OnAuthenticatedEvent() {
      // Becoming connected removes the one-shot connect and authentication handlers. The receive
      // and disconnect handlers stay attached for the lobby.
      IsConnected = true;
      IsConnecting = false;
      InetDirectClient.Instance.OnConnectFailed -= OnInetConnectFailed;
      InetDirectClient.Instance.OnAuthenticated -= OnAuthenticated;
      InetDirectClient.Instance.OnAuthenticationFailed -= OnAuthenticationFailed;

      // The server answers this with JoinSuccess, SpectatorJoinSuccess or JoinFailed, which
      // OnReceiveMessageEvent routes.
      Join joinMsg = new Join() {
        CharacterPermissions = AppManager.Instance.LocalCharacterPermissions,
        Password = _password,
        Spectator = _spectator,
      };
      NetMessage m = new NetMessage(
          MessageId.Join, 0, 0, JsonUtility.ToJson(joinMsg));
      InetDirectClient.Instance.SendMessage(m);
    }

    // Called from network thread.
    void OnInetDisconnected() {
      // Queue notification to be called in Unity event thread.
      _netEvents.Enqueue(new NetworkEvent() {
        MsgType = NetworkEvent.MessageType.Disconnected,
        Data = null
      });
    }

    /// <summary>
    /// Handles a disconnect reported by the network. The flags are cleared before listeners run, so
    /// a listener sees IsConnected false.
    /// </summary>
    void OnDisconnectedEvent() {
      Debug.Log("Client disconnected");
      IsConnected = false;
      IsConnecting = false;
      InetDirectClient.Instance.OnReceiveFromServer -= OnReceiveMessage;
      InetDirectClient.Instance.OnDisconnected -= OnInetDisconnected;

      OnDisconnected.Invoke();
    }

    /*** Handle received messages on Unity event thread. ***/

    void HandleCharactersSelected(string payload) {
    }

    void HandlePlayerSelectedCharacter(string payloadStr) {
      // Expects Session.Instance to hold a game state, as HandleJoinSuccess sets up. The player
      // index and slot from the message index the arrays directly.
      PlayerSelectedCharacter selected = JsonUtility.FromJson<PlayerSelectedCharacter>(payloadStr);
      Session.Instance.GameState.Players[selected.PlayerIdx].Characters[selected.Slot].Id =
          selected.Character;
      OnRemotePlayerSelectedCharacter.Invoke(selected.PlayerIdx, selected.Slot, selected.Character);
    }

    void HandlePlayerSelectedCharacterVariants(string payloadStr) {
      PlayerSelectedCharacterVariants selected =
          JsonUtility.FromJson<PlayerSelectedCharacterVariants>(payloadStr);
      // The deserialized list itself is stored, so the game state and the listeners share one list
      // object.
      Session.Instance.GameState.Players[selected.PlayerIdx].Characters[selected.Slot].SelectedVariants =
          selected.Variants;
      OnRemotePlayerSelectedCharacterVariants.Invoke(
          selected.PlayerIdx, selected.Slot, selected.Character, selected.Variants);
    }

    void HandleChat(string payloadStr) {
    }

    void HandleJoinFailed(string payloadStr) {
      JoinFailed joinFailedMsg = JsonUtility.FromJson<JoinFailed>(payloadStr);
      // A rejected Join is treated as an authentication failure: handlers are removed,
      // OnConnectFailed fires with the server's error, and the connection is closed.
      OnAuthenticationFailedEvent(joinFailedMsg.Error);
    }

    void HandleJoinSuccess(string payloadStr) {
      JoinSuccess joinSuccessMsg = JsonUtility.FromJson<JoinSuccess>(payloadStr);
      // For example, PlayerIdx 2 makes this client player 2 and puts the local permissions in
      // _characterPermissions[2]. A Session is created first if none exists, and it is then
      // initialized from the received state.
      _currentPlayerIdx = joinSuccessMsg.PlayerIdx;
      _characterPermissions[_currentPlayerIdx] = AppManager.Instance.LocalCharacterPermissions;
      Session session = Session.Instance;
      if (session == null) {
        session = AppManager.Instance.CreateSession();
      }
      session.InitializeFromReceivedGameState(joinSuccessMsg.GameState);

      OnJoinedGame.Invoke(joinSuccessMsg.PlayerIdx, session.GameState);
    }

    void HandlePlayerJoinedGame(string payloadStr) {
      PlayerJoinedGame playerJoinedGameMsg = JsonUtility.FromJson<PlayerJoinedGame>(payloadStr);
      // The local player's own name is not stored by HandleJoinSuccess. Names come only from these
      // messages, so never-filled slots stay null.
      _playerNames[playerJoinedGameMsg.PlayerIdx] = playerJoinedGameMsg.Name;
      _characterPermissions[playerJoinedGameMsg.PlayerIdx] = playerJoinedGameMsg.CharacterPermissions;
      OnRemotePlayerJoinedGame.Invoke(playerJoinedGameMsg.PlayerIdx, playerJoinedGameMsg.Name);
    }

    void HandlePlayerCanceledJoinGame(string payloadStr) {
      PlayerCanceledJoin playerCanceledJoinMsg = JsonUtility.FromJson<PlayerCanceledJoin>(payloadStr);
      // A cancelled slot becomes an empty string rather than null.
      _playerNames[playerCanceledJoinMsg.PlayerIdx] = string.Empty;
      OnRemotePlayerCanceledJoinGame.Invoke(playerCanceledJoinMsg.PlayerIdx);
    }

    void HandleSpectatorJoinSuccess(string payloadStr) {
      SpectatorJoinSuccess joinSuccessMsg = JsonUtility.FromJson<SpectatorJoinSuccess>(payloadStr);
      // -1 marks that this client holds no player slot. The index in the message is only logged,
      // and no Session is initialized; the game state goes only to listeners.
      _currentPlayerIdx = -1;
      Debug.LogFormat("Received join success! Local player ID is {0}", joinSuccessMsg.PlayerIdx);

      OnJoinedAsSpectator.Invoke(joinSuccessMsg.GameState);
    }

    void HandleSpectatorJoinedGame(string payloadStr) {
      SpectatorJoinedGame msg = JsonUtility.FromJson<SpectatorJoinedGame>(payloadStr);
      OnSpectatorJoinedGame.Invoke(msg.Name);
    }

    void HandleSpectatorLeftGame(string payloadStr) {
      SpectatorLeftGame msg = JsonUtility.FromJson<SpectatorLeftGame>(payloadStr);
      OnSpectatorLeftGame.Invoke(msg.Name);
    }

    void HandleReadyToStart(string payloadStr) {
      ReadyToStart readyToStartMsg = JsonUtility.FromJson<ReadyToStart>(payloadStr);
      // Readiness is only relayed to listeners; no local state records it.
      OnRemotePlayerReadyToStart.Invoke(readyToStartMsg.PlayerIdx);
    }

    void HandleCancelReadyToStart(string payloadStr) {
      CancelReadyToStart msg = JsonUtility.FromJson<CancelReadyToStart>(payloadStr);
      OnRemotePlayerCancelReadyToStart.Invoke(msg.PlayerIdx);
    }

    void HandleStartGame(string payloadStr) {
      StartGame startGameMsg = JsonUtility.FromJson<StartGame>(payloadStr);
      // Needs an existing Session. GameStarting detaches the handlers before listeners start the
      // game, so later messages are not queued, though records already taken into this Update
      // batch still run.
      Session.Instance.UpdateFromReceivedGameState(startGameMsg.GameState);

      GameStarting();
      OnStartGame.Invoke();
    }

    // Called from network thread.
    void OnReceiveMessage(NetMessage msg) {
      // Queue notification to be called in Unity event thread.
      _netEvents.Enqueue(new NetworkEvent() {
        MsgType = NetworkEvent.MessageType.Receive,
        Data = msg
      });
    }

    // Called from Unity event thread.
    void OnReceiveMessageEvent(NetMessage msg) {
      // Error messages are dropped silently, and unknown ids are only logged.
      switch (msg.Id) {
        case MessageId.JoinSuccess:
          HandleJoinSuccess(msg.Payload);
          break;

        case MessageId.JoinFailed:
          HandleJoinFailed(msg.Payload);
          break;

        case MessageId.PlayerJoinedGame:
          HandlePlayerJoinedGame(msg.Payload);
          break;

        case MessageId.PlayerCanceledJoin:
          HandlePlayerCanceledJoinGame(msg.Payload);
          break;

        case MessageId.CharactersSelected:
          HandleCharactersSelected(msg.Payload);
          break;

        case MessageId.PlayerSelectedCharacter:
          HandlePlayerSelectedCharacter(msg.Payload);
          break;

        case MessageId.PlayerSelectedCharacterVariants:
          HandlePlayerSelectedCharacterVariants(msg.Payload);
          break;

        case MessageId.ReadyToStart:
          HandleReadyToStart(msg.Payload);
          break;

        case MessageId.CancelReadyToStart:
          HandleCancelReadyToStart(msg.Payload);
          break;

        case MessageId.SpectatorJoinedGame:
          HandleSpectatorJoinedGame(msg.Payload);
          break;

        case MessageId.SpectatorLeftGame:
          HandleSpectatorLeftGame(msg.Payload);
          break;

        case MessageId.SpectatorJoinSuccess:
          HandleSpectatorJoinSuccess(msg.Payload);
          break;

        case MessageId.StartGame:
          HandleStartGame(msg.Payload);
          break;

        case MessageId.Error:
          break;

        default:
          Debug.LogFormat("Received unhandled message {0}", msg.Id);
          break;
      }
    }
  }
}
