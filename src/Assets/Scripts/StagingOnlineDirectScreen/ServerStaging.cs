using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Net;
using MIMELIO.Net.Discovery;
using MIMELIO.Net.Payload;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace MIMELIO.StagingOnlineDirectScreen
{

    /// <summary>
    /// Server-side coordination of the online 'direct' multiplayer staging area, where all
    /// the players for a game are selected. Online 'direct' defers specific player decisions
    /// and game related options until after the host player has entered the game.
    /// </summary>
    public class ServerStaging
    {
		protected bool[][] _characterPermissions = new bool[Constants.MaxPlayers][];

		/// <summary>
		/// The current number of players acquired for this game (less than or equal to the number
		/// of allowed players).
		/// </summary>
		private int _currentPlayerCount;

		/// <summary>
		/// Convenience for mapping clients (player connections) to player indices. If the connection
		/// is not bound to a player, it is a spectator instead.
		/// </summary>
		private Dictionary<string, int> _clientToPlayer = new Dictionary<string, int>();

		/// <summary>
		/// Tracks which player IDs are already used, so that they can be re-used after being cleared.
		/// </summary>
		private bool[] _usedPlayerIds = new bool[Constants.MaxPlayers];

		/// <summary>
		/// Convenience for mapping client connection IDs to their player name they send along with the
		/// JOIN message.
		/// </summary>
		private Dictionary<string, string> _clientToPlayerName = new Dictionary<string, string>();

		/// <summary>
		/// The name of each assigned player
		/// </summary>
		public string[] _playerNames = new string[Constants.MaxPlayers];

		/// <summary>
		/// Which players are marked as ready to go (start the game). Note that this is not meaningful until all
		/// player slots are taken.
		/// </summary>
		private bool[] _readyPlayers = new bool[Constants.MaxPlayers];

		/// <summary>
		/// The authorative resulting game state for this game
		/// </summary>
		private GameState _gameState;

		/// <summary>
		/// The options given to the server when hosting was started
		/// </summary>
		private NetworkGameOptions _options;

		/// <summary>
		/// True if hosting is active
		/// </summary>
		private bool _isHosting;

		/// <summary>
		/// Messages from clients converted into network events, and queued for processing when the pump is invoked
		/// on the game thread.
		/// </summary>
		private ConcurrentQueue<NetworkEvent> _netEvents = new ConcurrentQueue<NetworkEvent>();

		/// <summary>
		/// Tracks clients to forcefully disconnect later. We use this to provide time for the network
		/// stack to flush out a messasge to the client we want to last (such as a 'disconnect due to protocol error'
		/// message).
		/// </summary>
		private ConcurrentQueue<ClosingClient> _closingClients = new ConcurrentQueue<ClosingClient>();

		/// <summary>
		/// Tracks clients that we must skip all messages from. This is used in situations where the administrator
		/// has kicked or otherwise prohibited a client from staying in the game, and we wait for them to leave while
		/// ignoring all other messages that may have already been buffered or still come through from that client
		/// (which we are kicking).
		/// </summary>
		private ConcurrentDictionary<string, bool> _ignoredClients = new ConcurrentDictionary<string, bool>();

		/// <summary>
		/// Invoked when a connected client (player of spectator) sends the server a message, and the server
		/// must send a message to the other clients. In addition, this event is raised so that the local player
		/// can become aware that a remote player has sent a message (for instance, to show their updated
		/// character choice in the staging screen, or to stop animating if the message is 'disconnect').
		///
		/// Handlers should anticipate that their action is called from a thread associated with network i/o
		/// (which may be the, or a, main thread of the game) and should delegate work to the main game thread
		/// if one exists. They should be sure to immediately return after delegation.
		/// </summary>
		public Action<IPayload> OnMessageReceivedFromPlayer;

		/// <summary>
		/// Callback to notify the server has registered the given game ID for matchmaking.
		/// </summary>
		public Action<string> OnAdvertisedGameId;

		/// <summary>
		/// The version of the game being hosted
		/// </summary>
		private string _version;

		private class NetworkEvent
		{
			public enum MessageType
			{
				Connected,
				Disconnected,
				Receive
			};

			public MessageType MsgType;

			public string ClientId;

			public System.Object Data;
		};

		/// <summary>
		/// Tracks a single client we should disconnect at some point in the game
		/// thread. 
		/// </summary>
		private class ClosingClient
		{
			public string ClientId;
			public float CloseTime;
		};

		/// <summary>
		/// Convenience class for making logging requests across threads. Only Debug.Log()
		/// and specific overloads of LogFormat() are usable across threads. UnityEngine.Debug can
		/// no longer be used for logging if requests are made from threads other than the one
		/// whose frames are being executed by Unity.
		/// </summary>
		private static class Debug
        {
			public static void LogFormat(string fmt, params object[] args)
            {
				UnityEngine.Debug.LogFormat(fmt, args);
            }

			public static void LogErrorFormat(string fmt, params object[] args)
			{
				UnityEngine.Debug.LogErrorFormat(fmt, args);
			}

			public static void Log(string msg)
            {
				UnityEngine.Debug.Log(msg);
            }
        }

		private static class Time
        {
			public static float Now
            {
				get { return UnityEngine.Time.time; }
            }
        }

		public ServerStaging()
        {
        }

		/// <summary>
		/// Invoked when the outside code is no longer in the process of hosting a session, or continuing a hosting
		/// session (e.g. returning to main menu).
		/// </summary>
		public void Shutdown()
        {
			if (_gameState != null && (_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online))
			{
				StopAdvertising();
			}

			if (InetDirectServer.Instance != null)
			{
				InetDirectServer.Instance.OnInetPlayerConnected -= OnInetPlayerConnected;
				InetDirectServer.Instance.OnInetPlayerDisconnected -= OnInetPlayerDisconnected;
				InetDirectServer.Instance.OnReceiveFromClient -= OnReceiveFromClient;
				InetDirectServer.Instance.Log -= GameLog.NetworkLog;
			}

			if(LanDiscovery.Instance != null)
            {
				LanDiscovery.Instance.Log -= GameLog.NetworkLog;
            }

			if (InternetDiscovery.Instance != null)
			{
				InternetDiscovery.Instance.Log -= GameLog.NetworkLog;
			}
		}

		/// <summary>
		/// Sets the game state instance to update with data sent from the clients.
		/// </summary>
		/// <param name="gameState">The game state instance to update as changes are made.</param>
		public void SetGameState(GameState gameState)
        {
			_gameState = gameState;
        }

		/// <summary>
		/// Initializes this instance for online play and prepares it itself to start hosting a game.
		/// </summary>
		/// <param name="version">The version of the game being hosted</param>
		public void Initialize(string version)
        {
			_version = version;

			Session session = Session.Instance;

			for (var i = 0; i < Constants.MaxPlayers; i++)
			{
				_usedPlayerIds[i] = false;
				_readyPlayers[i] = false;
			}

			_isHosting = false;

			InetDirectServer.Instance.Log += GameLog.NetworkLog;
			LanDiscovery.Instance.Log += GameLog.NetworkLog;
			InternetDiscovery.Instance.Log += GameLog.NetworkLog;
		}

		/// <summary>
		/// Invoked before the message queue is dumped into 'CORE' engine, so that the
		/// server can safely interact with the network thread (queue the connections and
		/// disconnections, and messages received, then have the game thread process their
		/// effects in a timely fashion).
		///
		/// This should be called from every frame update on the main thread.
		/// </summary>
		public void PumpMessageQueue()
        {
			NetworkEvent netEvent;
			int maxCount = _netEvents.Count;
			while (maxCount > 0 && _netEvents.TryDequeue(out netEvent))
			{
				maxCount -= 1;
				switch (netEvent.MsgType)
				{
					case NetworkEvent.MessageType.Receive:
						OnReceiveMessageEvent(netEvent.ClientId, netEvent.Data as NetMessage);
						break;
					case NetworkEvent.MessageType.Disconnected:
						OnPlayerDisconnectedEvent(netEvent.ClientId, netEvent.Data as string);
						break;
					case NetworkEvent.MessageType.Connected:
						OnPlayerConnectedEvent(netEvent.ClientId, netEvent.Data as string);
						break;
				}
			}

			ClosingClient closing;
			maxCount = _closingClients.Count;
			while (maxCount > 0 && _closingClients.TryPeek(out closing))
			{
				if(closing.CloseTime > Time.Now)
                {
					// no more client items has reached its close time yet
					break;
                }

				_closingClients.TryDequeue(out closing);
				maxCount -= 1;
				InetDirectServer.Instance.CloseClientSession(closing.ClientId, false);
				bool tmp;
				_ignoredClients.TryRemove(closing.ClientId, out tmp); // Don't need to ignore this client anymore
			}
		}

		/// <summary>
		/// Recreates the advertisement payload (the information a remote potential player would see in the browser
		/// about hosted games. Invoke after the state of players has changed, and advertising should happen.
		/// </summary>
		private void UpdateAdvertisement()
        {
			if(_gameState.GameType == GameType.Lan)
            {
				var adInfo = CreateAdvertisement();
				string json = JsonUtility.ToJson(adInfo);
				LanDiscovery.Instance.SetAdvertisePayload(json);
			}
			else if(_gameState.GameType == GameType.Online)
            {
				bool twoCharacters = _gameState.NumberOfPlayers == 2;
				var characterIds = new List<CharacterId>(twoCharacters ? (2 * _gameState.NumberOfPlayers) : _gameState.NumberOfPlayers);
				for (var playerIndex = 0; playerIndex < _gameState.NumberOfPlayers; playerIndex++)
				{
					characterIds.Add(_gameState.Players[playerIndex].Characters[0].Id);
					if (twoCharacters)
					{
						characterIds.Add(_gameState.Players[playerIndex].Characters[1].Id);
					}
				}

				int[] charIdsAsInt = new int[characterIds.Count];
				for(int i = 0; i < characterIds.Count; ++i)
                {
					charIdsAsInt[i] = (int)characterIds[i];
                }

				InternetDiscovery.Instance.UpdateAdvertisePayload(_currentPlayerCount, charIdsAsInt);
            }
		}

		/// <summary>
		/// Retrieves an advertisment payload for advertising this hosted session
		/// </summary>
		/// <returns>The advertisement payload</returns>
		private MIMELIOServerAdvertisementInfo CreateAdvertisement()
        {
			bool twoCharacters = _gameState.NumberOfPlayers == 2;

			var result = new MIMELIOServerAdvertisementInfo()
			{
				Book = _gameState.BookId,
				NumberOfPlayers = _gameState.NumberOfPlayers,
				CurrentPlayers = _currentPlayerCount,
				Difficulty = _gameState.Difficulty,
				TableTalkMode = _gameState.TableTalkMode,
				CharacterIds = new List<CharacterId>(twoCharacters ? (2 * _gameState.NumberOfPlayers) : _gameState.NumberOfPlayers),
				AllowsSpectators = _options.AllowSpectators
			};

			for(int playerIndex = 0; playerIndex < _gameState.NumberOfPlayers; playerIndex++)
            {
				result.CharacterIds.Add(_gameState.Players[playerIndex].Characters[0].Id);
				if (twoCharacters)
				{
					result.CharacterIds.Add(_gameState.Players[playerIndex].Characters[1].Id);
				}
			}

			return result;
        }

		/// <summary>
		/// Starts advertising the values in the game state and options so that clients can match make with this game,
		/// either on the LAN or online, depending on the game type.
		/// </summary>
		private void StartAdvertising(string version)
        {
			if (_gameState.GameType == GameType.Lan)
			{
				var endpoints = new List<IPEndPoint>(16);
				InetDirectServer.Instance.GetReceiverEndpoints(ref endpoints);

				var advInfo = CreateAdvertisement();
				string json = JsonUtility.ToJson(advInfo);

				LanDiscovery.Instance.AdvertiseServer(version, "MIMELIO", System.Guid.NewGuid().ToString(), _options.HostedGameName, InetDirectServer.Instance.Port, json);
			}
			else if(_gameState.GameType == GameType.Online)
            {
				bool twoCharacters = _gameState.NumberOfPlayers == 2;
				var characterIds = new List<CharacterId>(twoCharacters ? (2 * _gameState.NumberOfPlayers) : _gameState.NumberOfPlayers);
				for(int playerIndex = 0; playerIndex < _gameState.NumberOfPlayers; playerIndex++)
                {
					characterIds.Add(_gameState.Players[playerIndex].Characters[0].Id);
					if(twoCharacters)
                    {
						characterIds.Add(_gameState.Players[playerIndex].Characters[1].Id);
                    }
                }

				int[] charIdsAsInt = new int[characterIds.Count];
				for(int i = 0; i < characterIds.Count; ++i)
                {
					charIdsAsInt[i] = (int)characterIds[i];
                }

				InternetDiscovery.Instance.OnAdvertisementResult += OnAdvertisementResult;
				InternetDiscovery.Instance.AdvertiseServer(_options.PrivateGame,
					(int)_gameState.BookId,
					_gameState.NumberOfPlayers,
					_currentPlayerCount,
					(int)_gameState.TableTalkMode,
					(int)_gameState.Difficulty,
					charIdsAsInt,
					InetDirectServer.Instance.Port,
					_options.AllowSpectators);
            }
        }

		/// <summary>
		/// Stop advertising this hosted game so that matchmaking clients can't discover the hosted game anymore.
		/// </summary>
		private void StopAdvertising()
        {
			if(LanDiscovery.Instance != null)
            {
				LanDiscovery.Instance.StopAdvertising();
            }

			if(InternetDiscovery.Instance != null)
            {
				InternetDiscovery.Instance.OnAdvertisementResult -= OnAdvertisementResult;
				InternetDiscovery.Instance.StopAdvertising();
            }
        }


		/// <summary>
		/// Checks that, if this character is taken by other players, the client is allowed to make a selection of that character (character switch).
		///
		/// A character is only taken when it is an initial selection (initial staging), and another player has alreay picked the taken character.
		/// </summary>
		/// <param name="characterId">The character to 'take'</param>
		/// <param name="playerIdx">The player taking the character</param>
		/// <param name="slot">The slot being taken</param>
		/// <returns></returns>
		private bool IsCharacterAvailableForPlayer(CharacterId characterId, int playerIdx, int slot)
        {
			bool allowed = true;
			if (characterId != CharacterId.Undefined)
			{
				for (int p = 0; p < _gameState.NumberOfPlayers; p++)
				{
					allowed &= _gameState.Players[p].Characters[0].Id != characterId || (p == playerIdx && slot == 0);
					if (_gameState.NumberOfPlayers == 2)
					{
						allowed &= _gameState.Players[p].Characters[1].Id != characterId || (p == playerIdx && slot == 1);
					}
				}
			}

			return allowed;
        }
		#region Staging State Changes

		/// <summary>
		/// Invoked when any hosting action should commence. Used to prepare for clients connecting and talking.
		/// 
		/// Safe to call from game thread calls only. 
		/// </summary>
		/// <param name="options">Information about the game to host</param>
		public void StartHosting(NetworkGameOptions options)
        {
			if(_isHosting)
            {
				Debug.LogFormat("Already hosting.");
				return;
            }
			_isHosting = true;

			for (var i = 0; i < Constants.MaxPlayers; i++)
			{
				_usedPlayerIds[i] = false;
				_readyPlayers[i] = false;
			}

			_options = options;

			InetDirectServer.Instance.OnInetPlayerConnected += OnInetPlayerConnected;
			InetDirectServer.Instance.OnInetPlayerDisconnected += OnInetPlayerDisconnected;
			InetDirectServer.Instance.OnReceiveFromClient += OnReceiveFromClient;

			InetDirectServer.Instance.StartHost(options.HostedGamePort, options.AllowSpectators ? 0 : _gameState.NumberOfPlayers);

			if (_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
			{
				StartAdvertising(_version);
			}
		}

		/// <summary>
		/// Stop hosting a server. This will make it impossible for new players to join the game, cancel advertisement, and
		/// will optionally boot existing players.
		///
		/// Safe to call from the game thread only.
		/// </summary>
		/// <param name="alsoBootPlayers">If true, boot the other players. If false, keep existing players hosting</param>
		public void StopHosting(bool alsoBootPlayers)
		{
			if (_isHosting)
			{
				InetDirectServer.Instance.OnInetPlayerConnected -= OnInetPlayerConnected;
				if (alsoBootPlayers)
				{
					InetDirectServer.Instance.OnInetPlayerDisconnected -= OnInetPlayerDisconnected;
					InetDirectServer.Instance.OnReceiveFromClient -= OnReceiveFromClient;
					_currentPlayerCount = 0;
					for (var i = 0; i < Constants.MaxPlayers; i++)
					{
						_usedPlayerIds[i] = false;
						_readyPlayers[i] = false;
						_playerNames[i] = string.Empty;
					}
					_clientToPlayer.Clear();
					_clientToPlayerName.Clear();
				}
				InetDirectServer.Instance.StopHost(alsoBootPlayers);
				if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
                {
					StopAdvertising();
                }
			}
			_isHosting = false;
		}

		/// <summary>
		/// Invoked when the host user themselves opts to join a hosted game.
		/// </summary>
		/// <param name="name">The name of the new player</param>
		/// <param name="characterPermissions">The permissions that this local player has regarding characters/decks they can play</param>
		/// <returns>-1 if the user can't join for some reason, 0+ if join successful (player index).</returns>
		public int LocalUser_Join(string name, bool[] characterPermissions)
        {
			int idx = AssignPlayerIdx("HOST");
			if(idx >= 0)
            {
				_playerNames[idx] = name;
				_characterPermissions[idx] = characterPermissions;
				var payload = new PlayerJoinedGame
				{
					PlayerIdx = idx,
					CharacterPermissions = characterPermissions,
					Name = name
				};

				uint msgId = 0;
				int asSerial = 0;
				InetDirectServer.Instance.SendMessageToAllClients(new NetMessage(payload.MessageId, msgId, asSerial, JsonUtility.ToJson(payload)));

				_currentPlayerCount += 1;
				if (_currentPlayerCount == _gameState.NumberOfPlayers)
				{
					Debug.Log("Server is now full");
				}
				if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
                {
					UpdateAdvertisement();
                }
			}
			return idx;
		}

		/// <summary>
		/// Invoked when the host user themselves opts out of a hosted game they joined; their player slot is freed as a guest's is when it leaves.
		/// </summary>
		public void LocalUser_CancelJoin()
		{
			OnPlayerDisconnectedEvent("HOST", null);
		}

		/// <summary>
		/// Invoked when the host player is marked as ready 
		/// </summary>
		public void LocalUser_Ready()
        {
			var playerIdx = PlayerIdForClient("HOST");
			_readyPlayers[playerIdx] = true;

			var payload = new ReadyToStart
			{
				PlayerIdx = playerIdx
			};

			uint msgId = 0;
			int asSerial = 0;
			InetDirectServer.Instance.SendMessageToAllClients(new NetMessage(payload.MessageId, msgId, asSerial, JsonUtility.ToJson(payload)));
        }

		/// <summary>
		/// Invoked when the host player cancels their ready status
		/// </summary>
		public void LocalUser_CancelReady()
        {
			var playerIdx = PlayerIdForClient("HOST");
			_readyPlayers[playerIdx] = false;

			var payload = new CancelReadyToStart
			{
				PlayerIdx = playerIdx
			};

			
			uint msgId = 0;
			int asSerial = 0;
			InetDirectServer.Instance.SendMessageToAllClients(new NetMessage(payload.MessageId, msgId, asSerial, JsonUtility.ToJson(payload)));
		}

		public void StartGame(int localPlayerIdx)
        {
			Session.Instance.InitializeInetDirectHost(localPlayerIdx, _characterPermissions, _clientToPlayer, _playerNames);
			InetDirectServer.Instance.GameStarting();
			var startGame = new StartGame(_gameState);
			uint msgId = 0;
			int asSerial = 0;
			var netMsg = new NetMessage(startGame.MessageId, msgId, asSerial, JsonUtility.ToJson(startGame));
			InetDirectServer.Instance.SendMessageToAllClients(netMsg);

			if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
            {
				StopAdvertising();
            }
		}

		/// <summary>
		/// Invoked when the local host has selected a new character
		/// </summary>
		/// <param name="characterId">the index of the character selected</param>
		/// <param name="slot">the slot for use with multi-deck players</param>
		/// <returns>True if the character choice was allowed, false if somehow this choice was not allowed.</returns>
		public bool LocalUser_SelectCharacter(CharacterId characterId, int slot)
        {
			var playerIdx = PlayerIdForClient("HOST");
			Debug.LogFormat("Select character {0} in slot {1}", characterId, slot);
			if(!IsCharacterAvailableForPlayer(characterId, playerIdx, slot))
            {
				return false;
            }

			PlayerSelectedCharacter selection = new PlayerSelectedCharacter(characterId, slot, playerIdx);
			uint msgId = 0;
			int asSerial = 0;
			NetMessage message = new NetMessage(MessageId.PlayerSelectedCharacter, msgId, asSerial, JsonUtility.ToJson(selection));
			InetDirectServer.Instance.SendMessageToAllClients(message);
			if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
            {
				UpdateAdvertisement();
            }
			return true;
        }

		/// <summary>
		/// Invoked when the host player physically picks up and then puts down a character (and, therefore, selects the variants without the opportunity to negate that
		/// choice).
		/// </summary>
		/// <param name="characterId">The character whose variants are being altered</param>
		/// <param name="slot">The slot for multi-deck users</param>
		/// <param name="variants">The variants to use for this character</param>
		public void LocalUser_SetCharacterVariants(CharacterId characterId, int slot, List<int> variants)
        {
			var playerIdx = PlayerIdForClient("HOST");
			var selection = new PlayerSelectedCharacterVariants(characterId, slot, variants, playerIdx);
			Debug.LogFormat("Player {0} selected {1} variants for character {2} in slot {3}", selection.PlayerIdx, variants.Count, characterId, slot);
			uint msgId = 0;
			int asSerial = 0;
			var message = new NetMessage(MessageId.PlayerSelectedCharacterVariants, msgId, asSerial, JsonUtility.ToJson(selection));
			InetDirectServer.Instance.SendMessageToAllClients(message);
		}

		/// <summary>
		/// Sends the given message to all players except the given client. Optionally can handle the message locally if no exceptions are made.
		/// </summary>
		///
		/// <param name="payload">The payload to send</param>
		/// <param name="exceptClientId">The client to EXCLUDE from the message (can be 'HOST' to skip local player)</param>
		void SendPayloadToAllPlayersExcept(IPayload payload, string exceptClientId)
        {
			uint msgId = 0;
			int asSerial = 0;
			InetDirectServer.Instance.SendMessageToAllClientsExcept(new NetMessage(payload.MessageId, msgId, asSerial, JsonUtility.ToJson(payload)), exceptClientId);

			if (OnMessageReceivedFromPlayer == null)
				return;

			OnMessageReceivedFromPlayer(payload);
		}
		#endregion

		#region Payload Handling
		/// <summary>
		/// Attempts to lookup an existing player ID for the given client, or unassigned (-1) if there is no player ID
		/// for the client.
		/// </summary>
		/// <param name="clientId">The client whose player ID should be retrieved</param>
		/// <returns>-1 for no associated player ID (not joined or error) or the 0+ player ID.</returns>
		private int PlayerIdForClient(string clientId)
        {
			int playerIdx = -1;
			if (!_clientToPlayer.TryGetValue(clientId, out playerIdx))
			{
				playerIdx = -1;
				Debug.LogFormat("No player ID for client {0}", clientId);
			}
			return playerIdx;
		}

		/// <summary>
		/// Invoked when a new connection is accepted with a client by the direct networking layer. Queues the event
		/// on a network thread and is dispatched as soon as a pump is invoked on the main thread.
		/// </summary>
		///
		/// <param name="clientId">The name of the new connection.</param>
		/// <param name="playerName">The player name supplied by the connection as part of 'URL'.</param>
		private void OnInetPlayerConnected(string clientId, string playerName)
        {
			_netEvents.Enqueue(new NetworkEvent
			{
				ClientId = clientId,
				Data = playerName,
				MsgType = NetworkEvent.MessageType.Connected
			});
		}

		/// <summary>
		/// Invoked when a new connection is accepted with a client by the direct networking layer. Invoked on the main thread during pump.
		/// </summary>
		///
		/// <param name="clientId">The name of the new connection.</param>
		/// <param name="playerName">The player name supplied by the connection as part of 'URL'.</param>
		private void OnPlayerConnectedEvent(string clientId, string playerName)
        {
			// Even if the player does not manage to join, remember their name in case the host chooses to manage the connection later (kick/ban)
			_clientToPlayerName[clientId] = playerName;
        }

		/// <summary>
		/// Invoked when a connection is closed by the direct networking layer. Queues the event
		/// on a network thread and is dispatched as soon as a pump is invoked on the main thread.
		/// </summary>
		///
		/// <param name="clientId">The id of the client that disconnected</param>
		/// <param name="extra">Possible extra information</param>
		private void OnInetPlayerDisconnected(string clientId, string extra)
        {
			_netEvents.Enqueue(new NetworkEvent
			{
				ClientId = clientId,
				Data = extra,
				MsgType = NetworkEvent.MessageType.Disconnected
			});
		}

		/// <summary>
		/// Invoked when a connection is closed by the direct networking layer. Invoked on the main thread during pump.
		/// </summary>
		///
		/// <param name="clientId">The id of the client that disconnected</param>
		/// <param name="extra">Possible extra information</param>
		private void OnPlayerDisconnectedEvent(string clientId, string extra)
		{
			Debug.LogFormat("Player {0} disconnected", clientId);
			int playerIdx = PlayerIdForClient(clientId);
			if (playerIdx >= 0)
			{
				Debug.LogFormat("Freeing up player idx {0}", playerIdx);
				_clientToPlayer.Remove(clientId);
				_playerNames[playerIdx] = string.Empty;
				_readyPlayers[playerIdx] = false;
				_usedPlayerIds[playerIdx] = false;
				var messageToPlayers = new PlayerCanceledJoin
				{
					PlayerIdx = playerIdx
				};
				SendPayloadToAllPlayersExcept(messageToPlayers, clientId);
				if (_currentPlayerCount == _gameState.NumberOfPlayers)
				{
					Debug.Log("Game is no longer full");
				}
				--_currentPlayerCount;
			}
			else
			{
				// Must be a spectator leaving
				string spectatorName;
				if (!_clientToPlayerName.TryGetValue(clientId, out spectatorName))
				{
					spectatorName = string.Format("Player-{0}", playerIdx + 1);
				}

				var message = new SpectatorLeftGame
				{
					Name = spectatorName
				};

				SendPayloadToAllPlayersExcept(message, clientId);
			}
			_clientToPlayerName.Remove(clientId);

			if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
            {
				UpdateAdvertisement();
            }
		}

		/// <summary>
		/// Invoked when a connected client player sends a character select message.
		/// </summary>
		/// <param name="clientId">The id of the client that sent the message</param>
		/// <param name="playerIdx">The id of the player that sent the message</param>
		/// <param name="msg">The enveloped network message</param>
		private void HandleSelectCharacter(string clientId, int playerIdx, NetMessage msg)
        {
			var select = JsonUtility.FromJson<SelectCharacter>(msg.Payload);

			bool allowCharacter = IsCharacterAvailableForPlayer(select.Character, playerIdx, select.Slot);
			if (allowCharacter)
			{
				_gameState.Players[playerIdx].Characters[select.Slot].Id = select.Character;
				Debug.LogFormat("Player {0} selected character {1} in slot {2}", playerIdx, select.Character, select.Slot);
				var selected = new PlayerSelectedCharacter(select.Character, select.Slot, playerIdx);
				SendPayloadToAllPlayersExcept(selected, clientId);
				if(_gameState.GameType == GameType.Lan ||_gameState.GameType == GameType.Online)
                {
					UpdateAdvertisement();
                }
			}
			else
			{
				Debug.LogFormat("Player {0} correcting back to character {1} in slot {2}", playerIdx, select.Character, select.Slot);
				// The choice is not allowed, because someone else has chosen this character already.
				// Instead of sending all players, send revert to the sender
				var correct = new PlayerSelectedCharacter(_gameState.Players[playerIdx].Characters[select.Slot].Id, select.Slot, playerIdx);
				uint msgId = 0;
				int asSerial = 0;
				var correctMsg = new NetMessage(select.MessageId, msgId, asSerial, JsonUtility.ToJson(correct));
				InetDirectServer.Instance.SendMessageToClient(clientId, correctMsg);
			}

		}

		/// <summary>
		/// Invoked when the given client player has picked up a character and made physical decisions about their deck.
		/// </summary>
		/// <param name="clientId">The id of the client that sent the message</param>
		/// <param name="playerIdx">The id of the player that sent the message</param>
		/// <param name="msg">The enveloped network message</param>
		private void HandleSelectCharacterVariants(string clientId, int playerIdx, NetMessage msg)
        {
			var select = JsonUtility.FromJson<SelectCharacterVariants>(msg.Payload);
			if (_gameState.Players[playerIdx].Characters[select.Slot].Id == select.Character)
			{
				_gameState.Players[playerIdx].Characters[select.Slot].SelectedVariants = select.Variants;
				var sayToAnyoneElse = new PlayerSelectedCharacterVariants(select.Character, select.Slot, select.Variants, playerIdx);
				SendPayloadToAllPlayersExcept(sayToAnyoneElse, clientId);
			}
			else
			{
				// Selected variants for a character the player didn't have at the time: correct the client.
				select.Character = _gameState.Players[playerIdx].Characters[select.Slot].Id;
				select.Variants = _gameState.Players[playerIdx].Characters[select.Slot].SelectedVariants;
				select.PlayerIdx = playerIdx;

				var correction = new PlayerSelectedCharacterVariants(_gameState.Players[playerIdx].Characters[select.Slot].Id, select.Slot, _gameState.Players[playerIdx].Characters[select.Slot].SelectedVariants, playerIdx);
				uint msgId = 0;
				int asSerial = 0;
				var correctMsg = new NetMessage(select.MessageId, msgId, asSerial, JsonUtility.ToJson(correction));
				InetDirectServer.Instance.SendMessageToClient(clientId, correctMsg);
			}
		}

		/// <summary>
		/// Allocates a player index for a given client. Must only be invoked if a player ID is not already allocated (otherwise, causes trouble).
		/// </summary>
		/// <param name="clientId">The client to assign an index to</param>
		/// <returns>The player ID assigned, or -1 if there is no room available to host the player.</returns>
		private int AssignPlayerIdx(string clientId)
        {
			int playerIdx = -1;
			if (!_clientToPlayer.TryGetValue(clientId, out playerIdx))
			{
				playerIdx = -1;
				for (var i = 0; i < _gameState.NumberOfPlayers && playerIdx < 0; ++i)
				{
					if (!_usedPlayerIds[i])
					{
						playerIdx = i;
						_usedPlayerIds[i] = true;
						break;
					}
				}

				if (playerIdx >= 0)
				{
					Debug.LogFormat("Assigning player idx {0} to client {1}", playerIdx, clientId);
					_clientToPlayer.Add(clientId, playerIdx);
				}
				else
				{
					Debug.LogFormat("Failed to assign a player ID for client {0} - out of players?", clientId);
					return -1;
				}
			}
			else
			{
				Debug.LogFormat("Using existing ID {0} for client {1}", playerIdx, clientId);
			}
			return playerIdx;
		}

		/// <summary>
		/// Handles the protocol for admitting a connected client into the server as a Player. Unlike spectators, Players must
		/// be allocated player indices along with the Join (although, in the future, pooling algorithms may set them on this
		/// client's behalf).
		/// </summary>
		///
		/// <param name="clientId">The client to assign the player index to</param>
		/// <param name="payload">The "Join" payload as received from the client who asked for the privilege</param>
		///
		/// <returns>True if the player joined, false if the join failed and the client was told so.</returns>
		private bool HandleJoinAsPlayer(string clientId, Join payload)
        {
			bool passwordValid = string.IsNullOrEmpty(_options.Password) || _options.Password == payload.Password;

			int newPlayerIdx = -1;
			if (passwordValid)
			{
				// Find a player ID for them
				newPlayerIdx = AssignPlayerIdx(clientId);

				// Announce join to everyone else        
				if (newPlayerIdx >= 0)
				{
					_currentPlayerCount += 1;
					if (_currentPlayerCount == _gameState.NumberOfPlayers)
					{
						Debug.Log("Server is now full");
					}

					string playerName;
					if (!_clientToPlayerName.TryGetValue(clientId, out playerName))
					{
						playerName = string.Format("Player-{0}", newPlayerIdx + 1);
					}

					_playerNames[newPlayerIdx] = playerName;

					_characterPermissions[newPlayerIdx] = payload.CharacterPermissions;
					var message = new PlayerJoinedGame
					{
						PlayerIdx = newPlayerIdx,
						CharacterPermissions = payload.CharacterPermissions,
						Name = playerName
					};
					SendPayloadToAllPlayersExcept(message, clientId);

					// Anounce join success
					var success = new JoinSuccess
					{
						PlayerIdx = newPlayerIdx,
						GameState = _gameState
					};

					uint msgId = 0;
					int asSerial = 0;
					var successMsg = new NetMessage(MessageId.JoinSuccess, msgId, asSerial, JsonUtility.ToJson(success));
					InetDirectServer.Instance.SendMessageToClient(clientId, successMsg);
					if(_gameState.GameType == GameType.Lan || _gameState.GameType == GameType.Online)
                    {
						UpdateAdvertisement();
                    }
				}
				else
				{
					Debug.LogFormat("Failed to assign a player ID for client {0} - server full?", clientId);
				}
			}
			// If there is no speific player ID, then the join failed.
			if (newPlayerIdx < 0)
			{
				var fail = new JoinFailed
				{
					Error = passwordValid ? "server_full" : "bad_auth"
				};

				uint msgId = 0;
				int asSerial = 0;
				var failMsg = new NetMessage(MessageId.JoinFailed, msgId, asSerial, JsonUtility.ToJson(fail));
				InetDirectServer.Instance.SendMessageToClient(clientId, failMsg);

				// We can close this, because client data retention is not important at this stage
				// (NOTE: We do this after a delay to prevent interrupting the flush in the network stack)
				_closingClients.Enqueue(new ClosingClient
				{
					ClientId = clientId,
					CloseTime = Time.Now + 2f
				});
				_ignoredClients.TryAdd(clientId, true);

				return false;
			}
			return true;
		}

		/// <summary>
		/// Handles the protocol for admitting a connected client into the server as a Spectator. Unlike Player, Spectators do not
		/// get assigned a player index, and therefore can not be given first time selections and corrections to selections.
		/// </summary>
		///
		/// <param name="clientId">The client to assign the player index to</param>
		///
		/// <returns>True if the spectator joined, false if the join failed and the client was told so.</returns>
		private bool HandleJoinAsSpectator(string clientId, Join payload)
        {
			bool passwordValid = _options.AllowSpectators && (string.IsNullOrEmpty(_options.SpectatorPassword) || _options.SpectatorPassword == payload.Password);
			if(passwordValid)
            {
				Debug.LogFormat("Client {0} added as spectator.", clientId);
				string spectatorName;
				if(!_clientToPlayerName.TryGetValue(clientId, out spectatorName))
                {
					spectatorName = string.Empty;
                }

				var message = new SpectatorJoinedGame
				{
					Name = spectatorName
				};

				// Announce join to everyone else
				SendPayloadToAllPlayersExcept(message, clientId);

				// Announce join success
				var success = new SpectatorJoinSuccess
				{
					GameState = _gameState
				};

				uint msgId = 0;
				int asSerial = 0;
				var successMsg = new NetMessage(MessageId.SpectatorJoinSuccess, msgId, asSerial, JsonUtility.ToJson(success));
				InetDirectServer.Instance.SendMessageToClient(clientId, successMsg);
			}
			else
            {
				var fail = new JoinFailed
				{
					Error = "bad_auth"
				};

				uint msgId = 0;
				int asSerial = 0;
				var failMsg = new NetMessage(MessageId.JoinFailed, msgId, asSerial, JsonUtility.ToJson(fail));
				InetDirectServer.Instance.SendMessageToClient(clientId, failMsg);

				// We can close this, because client data retention is not important at this stage
				// (NOTE: We do this after a delay to prevent interrupting the flush in the network stack)
				_closingClients.Enqueue(new ClosingClient
				{
					ClientId = clientId,
					CloseTime = Time.Now + 2f
				});
				_ignoredClients.TryAdd(clientId, true);

				return false;
			}

			return true;

		}

		/// <summary>
		/// Invoked when a connected client player sends a join requst message - presumably as a join as a player, but possibly as a join as spectator.
		/// </summary>
		///
		/// <param name="clientId">The id of the client that sent the message</param>
		/// <param name="playerIdx">The id of the player that sent the message</param>
		/// <param name="msg">The enveloped network message</param>
		private void HandleJoin(string clientId, int playerIdx, NetMessage msg)
        {
			var join = JsonUtility.FromJson<Join>(msg.Payload);
			Debug.LogFormat("Join request from client {0} player {1}", clientId, playerIdx);

			bool joined = false;

			if(join.Spectator)
            {
				joined = HandleJoinAsSpectator(clientId, join);
			}
			else
            {
				joined = HandleJoinAsPlayer(clientId, join);
			}

			if (!joined)
			{
				return;
			}

			// Now tell this player about all the others we can with the current data
			for (int p = 0; p < _gameState.NumberOfPlayers; p++)
			{
				if (_usedPlayerIds[p] && (p != playerIdx))
				{
					string playerName = _playerNames[p];
					var msgToNewClient = new PlayerJoinedGame
					{
						PlayerIdx = p,
						Name = playerName,
						CharacterPermissions = _characterPermissions[p]
					};

					var netMsg = new NetMessage(msgToNewClient.MessageId, 0, 0, JsonUtility.ToJson(msgToNewClient));
					InetDirectServer.Instance.SendMessageToClient(clientId, netMsg);

					if (_readyPlayers[p])
					{
						// Also catch them up if this already-existing player is already marked as ready (since other clients might misinterpret
						// this new client ready as applied to THIS player)
						var rdyToStart = new ReadyToStart
						{
							PlayerIdx = p
						};

						var netReadyMsg = new NetMessage(rdyToStart.MessageId, 0, 0, JsonUtility.ToJson(rdyToStart));
						InetDirectServer.Instance.SendMessageToClient(clientId, netReadyMsg);
					}
				}
			}
		}

		/// <summary>
		/// Invoked when a connected client player marks their player as ready to go.
		/// </summary>
		///
		/// <param name="clientId">The id of the client that sent the message</param>
		/// <param name="playerIdx">The id of the player that sent the message</param>
		/// <param name="msg">The enveloped network message</param>
		private void HandleReadyToStart(string clientId, int playerIdx, NetMessage msg)
        {
			_readyPlayers[playerIdx] = true;
			var ready = JsonUtility.FromJson<ReadyToStart>(msg.Payload);
			ready.PlayerIdx = playerIdx;
			SendPayloadToAllPlayersExcept(ready, clientId);
		}

		/// <summary>
		/// Invoked when a connected client player marks their player as NOT ready to go - presumably from an existing ready state
		/// (cancelling a ready request).
		/// </summary>
		///
		/// <param name="clientId">The id of the client that sent the message</param>
		/// <param name="playerIdx">The id of the player that sent the message</param>
		/// <param name="msg">The enveloped network message</param>
		private void HandleCancelReadyToStart(string clientId, int playerIdx, NetMessage msg)
        {
			_readyPlayers[playerIdx] = false;
			var cancelReady = JsonUtility.FromJson<CancelReadyToStart>(msg.Payload);
			cancelReady.PlayerIdx = playerIdx;
			SendPayloadToAllPlayersExcept(cancelReady, clientId);
		}
		#endregion

		#region Network Messages and Pump
		/// <summary>
		/// Invoked when a message is received from a client player on the network thread, but whose action should
		/// be done on the game thread.
		/// </summary>
		/// <param name="clientId">The client that sent the message</param>
		/// <param name="message">The network message received from the client</param>
		private void OnReceiveFromClient(string clientId, NetMessage message)
        {
			_netEvents.Enqueue(new NetworkEvent
			{
				ClientId = clientId,
				Data = message,
				MsgType = NetworkEvent.MessageType.Receive
			});
		}
		/// <summary>
		/// Invoked on the main game thread when a NetMessage received from a client is pumped
		/// (therefore, OK to deal with business logic for the message).
		/// </summary>
		/// <param name="clientId">The client that sent the message</param>
		/// <param name="message">The message as encapsulated into a net message</param>
		private void OnReceiveMessageEvent(string clientId, NetMessage message)
        {
			bool readyToHandle = false;
			if(_ignoredClients.TryGetValue(clientId, out readyToHandle))
            {
				// Ignore messages from a client we are about to disconnect
				return;
            }

			int playerIdx = -1;
			switch (message.Id)
            {
				case MessageId.SelectCharacter:
					playerIdx = PlayerIdForClient(clientId);
					if (playerIdx != -1)
					{
						HandleSelectCharacter(clientId, playerIdx, message);
					}
					break;
				case MessageId.SelectCharacterVariants:
					playerIdx = PlayerIdForClient(clientId);
					if (playerIdx != -1)
					{
						HandleSelectCharacterVariants(clientId, playerIdx, message);
					}
					break;
				case MessageId.Join:
					HandleJoin(clientId, playerIdx, message);
					break;
				case MessageId.ReadyToStart:
					playerIdx = PlayerIdForClient(clientId);
					if(playerIdx != -1)
                    {
						HandleReadyToStart(clientId, playerIdx, message);
                    }
					break;
				case MessageId.CancelReadyToStart:
					playerIdx = PlayerIdForClient(clientId);
					if(playerIdx != -1)
                    {
						HandleCancelReadyToStart(clientId, playerIdx, message);
                    }
					break;
				default:
					Debug.LogFormat("Received invalid message {0} from {1}", message.Id, clientId);
					break;
			}
		}

		private void OnAdvertisementResult(string gameId)
        {
			if (OnAdvertisedGameId == null)
				return;

			OnAdvertisedGameId(gameId);
		}
		#endregion
	}
}
