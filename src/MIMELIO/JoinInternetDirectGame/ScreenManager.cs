/*
 * Drives the guest side of a direct internet or LAN game lobby. It collects host, port, password
 * and player name, resolves the host to endpoints, and asks the sibling ClientStaging component to
 * connect. While connecting or connected it subscribes to a fixed set of staging events, and
 * removes that same set on cancel, disconnect, failure or lost connection; _isConnecting and
 * _isConnected decide which of these paths may run. Once joined, it mirrors the shared GameState
 * into the local and remote player rows and sends the local player's character and variant choices
 * back through staging. A counter, _suppressChangeEvents, mutes toggle callbacks while the code
 * itself rewrites the UI, and animated dialogs on one layer report progress and errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net;
using MIMELIO.UI;
using MIMELIO.Gameplay;
using TMPro;

namespace MIMELIO.JoinInternetDirectGame
{
	/// <summary>
	/// Awake fetches the staging component that carries all network traffic, so the attribute
	/// ensures it is on the same GameObject.
	/// </summary>
	[RequireComponent(typeof(ClientStaging))]
	public class ScreenManager: MonoBehaviour
	{
		#region Fixed references
		/// <summary>
		/// Shown only after joining as a player; it is hidden at start, on disconnect and while
		/// spectating.
		/// </summary>
		[SerializeField]
		private GameObject _localPlayerArea;

		[SerializeField]
		private GameObject _remotePlayersArea;

		[SerializeField]
		private GameObject _chatField;

		/// <summary>
		/// Indexed by the player index from the host. Rows at or beyond NumberOfPlayers are hidden
		/// on join, and the local player's own row is hidden because the local area shows that
		/// player.
		/// </summary>
		[SerializeField]
		private InetPlayerRow[] _playerRows;
		#endregion

		#region Toggle variants
		/// <summary>
		/// Prefab cloned under the variant list's Content when a character has more variants than
		/// there are toggles already made.
		/// </summary>
		[SerializeField]
		private ToggleWithLabel _variantToggleTemplate;

		[SerializeField]
		private RectTransform _variantSection;

		/// <summary>
		/// Holds the reusable toggle array; SetupVariantChoices grows it but never shrinks it, and
		/// hides spare entries instead.
		/// </summary>
		[SerializeField]
		private CharacterVariantSection _variantToggles;
		#endregion

		#region Character selection
		/// <summary>
		/// Shows the local player's first character; its CharacterId and variants are kept in step
		/// with slot 0 in _gameState.
		/// </summary>
		[SerializeField]
		private EditCharacterButton _localCharacterToggle;

		/// <summary>
		/// Second-slot counterpart, made active only in two-player games.
		/// </summary>
		[SerializeField]
		private EditCharacterButton _localSecondCharacterToggle;

		[SerializeField]
		private InetPlayerRow _localPlayerRow;

		/// <summary>
		/// Re-pointed at a player and slot with SetPlayerSlot, which is also used to revert a
		/// rejected pick to the stored state.
		/// </summary>
		[SerializeField]
		private CharacterPickList _characterPickList;
		#endregion

		#region Dialogs
		/// <summary>
		/// Duration in seconds of every dialog scale tween and cover fade.
		/// </summary>
		[SerializeField]
		private float _dialogPopTime = 0.2f;

		[Header("Dialogs")]
		[SerializeField]
		[Space(10)]
		private GameObject _dialogLayer;

		/// <summary>
		/// Dimming cover behind dialogs, faded to 0xE0/255 (about 0.88 alpha) while an error or
		/// progress dialog is up.
		/// </summary>
		[SerializeField]
		private Image _dialogCover;

		[SerializeField]
		private RectTransform _connectInfoDialog;

		/// <summary>
		/// These four input fields are locked while a connection is attempted or live, and unlocked
		/// whenever it ends.
		/// </summary>
		[SerializeField]
		private TMP_InputField _hostAddressField;

		[SerializeField]
		private TMP_InputField _gamePortField;

		[SerializeField]
		private TMP_InputField _passwordField;

		[SerializeField]
		private TMP_InputField _playerNameField;

		/// <summary>
		/// Made interactable only by CheckInputFields, and only when every field passes its check.
		/// </summary>
		[SerializeField]
		private Button _connectDisconnectButton;

		[SerializeField]
		[Space(5)]
		private RectTransform _disconnectedDialog;

		[SerializeField]
		[Space(5)]
		private ConnectFailedDialog _connectFailedDialog;

		[SerializeField]
		[Space(5)]
		private RectTransform _connectingDialog;

		/// <summary>
		/// Filled with "address port N" for each attempt, including each LAN fallback endpoint.
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI _connectingAddressField;
		#endregion

		#region Common dialogs
		/// <summary>
		/// The key switches between Menu and a disconnect label, so the back button reads as the
		/// action it will take.
		/// </summary>
		[SerializeField]
		[Space(5)]
		private LocalizedText _backButtonLocalization;

		[Header("Common Dialogs")]
		[SerializeField]
		[Space(10)]
		private GameObject _networkUnavailableDialog;
		#endregion

		/// <summary>
		/// A nesting counter rather than a flag: each path that rewrites toggles increments and
		/// later decrements it, and OnVariantToggled ignores changes while it is above zero.
		/// </summary>
		private int _suppressChangeEvents;
		/// <summary>
		/// Index of the local player in _gameState.Players; it is -1 before joining and while
		/// spectating.
		/// </summary>
		private int _currentPlayer = -1;
		/// <summary>
		/// Character slot being edited, 0 or 1; slot 1 is used only in two-player games.
		/// </summary>
		private int _currentSlot = 0;
		private NetworkGameOptions _options;
		private GameState _gameState;
		/// <summary>
		/// _isConnecting is true from InternalConnect until a join, failure or cancel, and
		/// _isConnected is true once joined. InternalConnect refuses to start while either one is
		/// set.
		/// </summary>
		private bool _isConnected = false;
		private bool _isConnecting = false;
		private ClientStaging _staging;
		/// <summary>
		/// Position of the current attempt in the endpoint list; after a failure it advances only
		/// along the LAN host's Endpoints.
		/// </summary>
		private int _connectAddressIndex;
		private List<ServiceEndpoint> _connectAddresses;

		#region Input control
		/// <summary>
		/// Setting _lastCheck one interval in the past lets the first unforced address check run
		/// without waiting.
		/// </summary>
		private void Awake()
		{
			_staging = GetComponent<ClientStaging>();
			_lastCheck = Time.time - INPUT_CHECK_INTERVAL;
			_lastCheckResult = false;
		}

		/// <summary>
		/// Pairs with the registration at the end of Start, so a disabled screen no longer receives
		/// back presses.
		/// </summary>
		private void OnDisable()
		{
			AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
		}
		#endregion

		#region Navigation
		/// <summary>
		/// Checks dialogs from the topmost state down: a disconnected notice first, then a failure
		/// notice, then an attempt in progress, and only then the general back action.
		/// </summary>
		private void BackButtonHandler()
		{
			// Control is complicated due to a variety of screens that might be up...
			if (_disconnectedDialog.gameObject.activeSelf)
			{
				OnConfirmDisconnectedDialog();
			}
			else
			if (_connectFailedDialog.gameObject.activeSelf)
			{
				OnConfirmConnectFailedDialog();
			}
			else
			if (_connectingDialog.gameObject.activeSelf)
			{
				CancelConnect();
			}
			else
			{
				OnBackButton();
			}
		}

		/// <summary>
		/// First terminates the staging connection, then takes one exit. A LAN join returns to the
		/// join screen. A live connection or a pending attempt only unwinds that connection or
		/// attempt. Otherwise the session is destroyed and the start menu is shown.
		/// </summary>
		public void OnBackButton()
		{
			_staging.TerminateConnection();

			if (AppManager.Instance.LanHostSelection != null)
			{
				// Cleared so that a later Start of this screen shows the connect-info dialog
				// instead of auto-connecting.
				AppManager.Instance.LanHostSelection = null;

				if (Session.Instance != null)
				{
					AppManager.Instance.DestroySession();
				}

				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinInternetGame);
			}
			else
			// If we're connected, just disconnect.
			if (_isConnected)
			{
				Disconnect();
			}
			else
			// or if we're trying to connect.
			if (_isConnecting)
			{
				CancelConnect();
			}
			else
			// Cancel networked session and go back to start screen.
			{
				if (Session.Instance != null)
				{
					AppManager.Instance.DestroySession();
				}

				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
			}
		}
		#endregion

		#region Play readiness
		/// <summary>
		/// Forwards the local ready toggle; remote readiness arrives separately through the ready
		/// events.
		/// </summary>
		public void OnReadyButton(bool isReady)
		{
			if (isReady)
			{
				_staging.ReadyToStart();
			}
			else
			{
				_staging.CancelReadyToStart();
			}
		}
		#endregion

		#region Chat
		public void OnChatSend()
		{
		}
		#endregion

		/// <summary>
		/// Clearing the LAN selection before leaving keeps a later Start of this screen from
		/// auto-connecting.
		/// </summary>
		private void GameStarting()
		{
			AppManager.Instance.LanHostSelection = null;
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
		}

		/// <summary>
		/// Called when the user switches which slot to edit. It needs a joined game, because it
		/// indexes _gameState by the new player and slot. It then rebuilds the variant toggles for
		/// the character already in that slot.
		/// </summary>
		public void OnSlotChange(int playerIndex, int slotIndex)
		{
			_currentPlayer = playerIndex;
			_currentSlot = slotIndex;
			_characterPickList.SetPlayerSlot(playerIndex, slotIndex, _gameState);

			SetupVariantChoices(_gameState.Players[_currentPlayer].Characters[_currentSlot].Id);
		}

		/// <summary>
		/// A character is taken if any player's slot 0 holds it; slot 1 is also checked, but only
		/// in two-player games. Undefined is always available, so a slot can be cleared. Example:
		/// with 2 players where player 1 has X in slot 1, picking X returns false; with 3 players
		/// only slot 0 of each player is compared.
		/// </summary>
		private bool IsCharacterAvailable(CharacterId characterId)
		{
			bool isAvailable = true;
			if (characterId != CharacterId.Undefined)
			{
				for (int i = 0; i < _gameState.NumberOfPlayers; i++)
				{
					isAvailable &= (_gameState.Players[i].Characters[0].Id != characterId);
					if (_gameState.NumberOfPlayers == 2)
					{
						isAvailable &= (_gameState.Players[i].Characters[1].Id != characterId);
					}
				}
			}
			return isAvailable;
		}

		#region Selection handling
		/// <summary>
		/// Accepts a pick only if no player holds it. It then resets that slot's variants, clears
		/// local readiness, and tells staging the character and then an empty variant list, in that
		/// order, before rebuilding the variant UI. A rejected pick re-syncs the pick list to the
		/// stored state.
		/// </summary>
		public void OnCharacterSelectionChange(CharacterId characterId)
		{
			if (IsCharacterAvailable(characterId))
			{
				_gameState.Players[_currentPlayer].Characters[_currentSlot].Id = characterId;
				_gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants = new List<int>();
				if (_currentSlot == 0)
				{
					_localCharacterToggle.CharacterId = characterId;
				}
				else
				{
					_localSecondCharacterToggle.CharacterId = characterId;
				}
				// Any change of character withdraws the local ready state shown in the row.
				_localPlayerRow.ReadyToStart = false;
				_staging.SelectCharacter(_currentSlot, characterId);
				_staging.SelectCharacterVariants(_currentSlot, characterId, new List<int>());

				SetupVariantChoices(characterId);
				SetupLocalCharacterVariantDisplay(_currentSlot);

				// In two-player games, choosing a real character in one slot turns on the other
				// slot's toggle while that slot is still Undefined. The |= only ever switches the
				// toggle on, never off.
				if (_gameState.NumberOfPlayers == 2)
				{
					if (characterId != CharacterId.Undefined)
					{
						// Automatic "none" for other slot.
						if (_currentSlot == 0)
						{
							_localSecondCharacterToggle.Toggle.isOn |= _localSecondCharacterToggle.CharacterId == CharacterId.Undefined;
						}
						else
						{
							_localCharacterToggle.Toggle.isOn |= _localCharacterToggle.CharacterId == CharacterId.Undefined;
						}
					}
				}
			}
			else
			{
				// Revert character selection.
				_characterPickList.SetPlayerSlot(_currentPlayer, _currentSlot, _gameState);
			}
		}
		#endregion

		#region Network setup
		/// <summary>
		/// Runs with change events suppressed, so filling the fields from saved options does not
		/// count as user edits. The counter is decremented on both the early return and the normal
		/// path.
		/// </summary>
		private void Start()
		{
			++_suppressChangeEvents;

			var session = Session.Instance;
			_isConnected = false;
			_isConnecting = false;

			_hostAddressField.interactable = true;
			_gamePortField.interactable = true;
			_passwordField.interactable = true;
			_playerNameField.interactable = true;

			_options = AppManager.Instance.Options.NetworkGameOptions;

			_passwordField.text = _options.Password;
			_playerNameField.text = _options.PlayerName;
			_hostAddressField.text = _options.LastServerAddress;
			_gamePortField.text = _options.LastServerPort.ToString();

			// Load the player name from Game Center if we are using it.
			if (Social.Active != null)
			{
				_playerNameField.text = Social.Active.localUser.authenticated ? Social.Active.localUser.userName : _playerNameField.text;
			}

			_localPlayerArea.SetActive(false);
			_remotePlayersArea.SetActive(false);

			// With no network the connect UI stays hidden. This branch returns before the end of
			// Start, so the back-button handler is not registered.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Debug.Log("Network is not reachable.");

				_dialogLayer.gameObject.SetActive(false);
				_networkUnavailableDialog.SetActive(true);
				--_suppressChangeEvents;
				return;
			}

			_networkUnavailableDialog.SetActive(false);

			// A LAN host picked elsewhere skips the dialog and connects straight to its first
			// endpoint using the saved options, so the typed fields are not read here.
			if (AppManager.Instance.LanHostSelection != null)
			{
				// Automatically connect to LAN service.
				Debug.Log("Connecting to discovered LAN host.");
				_connectAddressIndex = 0;
				_connectAddresses = AppManager.Instance.LanHostSelection.Endpoints;
				ServiceEndpoint ep = _connectAddresses[_connectAddressIndex];
				InternalConnect(ep.address, ep.port, _options.PlayerName,
					_options.Password, _options.Spectator);
			}
			else
			{
				// Pop up a dialog for the player to enter connection details.
				ShowConnectInfoDialog();
				// force skips the two-second throttle, so the button state is right as soon as the
				// dialog opens.
				CheckValidAddress(_hostAddressField.text.Trim(), true);
				CheckInputFields();
			}

			--_suppressChangeEvents;

			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
		}

		/// <summary>
		/// One button toggles between connecting and disconnecting; presses during an attempt are
		/// ignored.
		/// </summary>
		public void ConnectDisconnect()
		{
			if (_isConnecting)
			{
				return;
			}

			if (_isConnected)
			{
				Disconnect();
			}
			else
			{
				Connect();
			}
		}

		/// <summary>
		/// Subscribes to every staging event before calling Connect, so no event fired during the
		/// attempt is missed; each exit path removes this same list. Returning early when already
		/// connecting or connected also keeps the listeners from being added twice.
		/// </summary>
		private void InternalConnect(string address, int port, string playerName, string password, bool spectator)
		{
			if (_isConnected || _isConnecting)
			{
				Debug.LogFormat("Already {0}", _isConnected ? "connected" : "connecting");
				return;
			}

			_isConnecting = true;

			_staging.OnConnectFailed.AddListener(OnConnectFailedEvent);
			_staging.OnDisconnected.AddListener(OnDisconnectedEvent);
			_staging.OnJoinedGame.AddListener(OnJoinedGame);
			_staging.OnRemotePlayerJoinedGame.AddListener(OnRemotePlayerJoinedGame);
			_staging.OnRemotePlayerCanceledJoinGame.AddListener(OnRemotePlayerCanceledJoinGame);
			_staging.OnRemotePlayerSelectedCharacter.AddListener(OnRemotePlayerSelectedCharacter);
			_staging.OnRemotePlayerSelectedCharacterVariants.AddListener(OnRemotePlayerSelectedCharacterVariants);
			_staging.OnRemotePlayerReadyToStart.AddListener(OnRemotePlayerReadyToStart);
			_staging.OnRemotePlayerCancelReadyToStart.AddListener(OnRemotePlayerCancelReadyToStart);
			_staging.OnJoinedAsSpectator.AddListener(OnJoinedAsSpectator);
			_staging.OnSpectatorJoinedGame.AddListener(OnSpectatorJoinedGame);
			_staging.OnSpectatorLeftGame.AddListener(OnSpectatorLeftGame);
			_staging.OnStartGame.AddListener(OnStartGame);

			Debug.LogFormat("Opening connection to {0} port {1}", address, port);

			_staging.Connect(address, port, password, playerName, spectator);

			ShowConnectingDialog();
			_connectingAddressField.text = string.Format("{0} port {1}", address, port);
		}

		/// <summary>
		/// Resolves the address through DNS and returns either the host entry or a localized
		/// message for the failure dialog. ArgumentNullException and ArgumentOutOfRangeException
		/// derive from ArgumentException, so they must be caught before it to get their own log
		/// text.
		/// </summary>
		private bool CheckAddressEntry(string address, out System.Net.IPHostEntry entry, out string message)
		{
			message = null;
			entry = null;
			try
			{
				entry = System.Net.Dns.GetHostEntry(address);
			}
			catch (ArgumentNullException)
			{
				Debug.LogFormat("Invalid address {0}: null", address);
				message = string.Format(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-InvalidAddress-Body"), address);
				return false;
			}
			catch (ArgumentOutOfRangeException)
			{
				Debug.LogFormat("Invalid address {0}: too long", address);
				message = string.Format(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-InvalidAddress-Body"), address);
				return false;
			}
			catch (System.Net.Sockets.SocketException x)
			{
				// Socket error code 11001 is logged as not found and gets the host-not-found
				// message; any other code gets the generic invalid-address message.
				if (x.ErrorCode == 11001)
				{
					Debug.LogFormat("Invalid address {0}: not found", address);
					message = string.Format(LocalizationManager.GetString(StringDomain.UI,
						"Dialog-Guest-ConnectFailed-HostNotFound-Body"), address);
				}
				else
				{
					Debug.LogFormat("Invalid address {0}: {1}", address, x.ErrorCode);
					message = string.Format(LocalizationManager.GetString(StringDomain.UI,
						"Dialog-Guest-ConnectFailed-InvalidAddress-Body"), address);
				}
				return false;
			}
			catch (ArgumentException)
			{
				Debug.LogFormat("Invalid address {0}: argument exception", address);
				message = string.Format(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-Other"), address);
				return false;
			}
			catch (System.Exception)
			{
				Debug.LogFormat("Invalid address {0}: other exception", address);
				message = string.Format(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-Other"), address);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the endpoint list from the typed address, saves the entered options, then starts
		/// with the first endpoint. A literal IP yields one endpoint. A host name is resolved, its
		/// IPv6 addresses are placed ahead of IPv4, and other address families are dropped.
		/// </summary>
		public void Connect()
		{
			string address = _hostAddressField.text.Trim();
			// Relies on CheckInputFields, which enables the button only after the port text parses
			// to a number from 1 to 65534.
			int port = int.Parse(_gamePortField.text);
			string playerName = _playerNameField.text.Trim();
			string password = _passwordField.text.Trim();
			bool spectator = false;

			System.Net.IPAddress addr;

			if (System.Net.IPAddress.TryParse(address, out addr))
			{
				_connectAddresses = new List<ServiceEndpoint>(1);
				_connectAddresses.Add(new ServiceEndpoint { address = address.ToString(), port = port });
			}
			else
			{
				System.Net.IPHostEntry hostEntry;
				string message;
				if (!CheckAddressEntry(address, out hostEntry, out message))
				{
					Debug.LogFormat("Failed to check address.");
					ShowConnectFailedDialog(message);
					return;
				}
				_connectAddresses = new List<ServiceEndpoint>(16);
				for (int addrIdx = 0; addrIdx < hostEntry.AddressList.Length; addrIdx++)
				{
					System.Net.IPAddress hostAddress = hostEntry.AddressList[addrIdx];
					// Each IPv6 address is inserted at index 0, so IPv6 addresses end up first but
					// in reverse order. Example: AddressList [v4a, v6a, v6b] gives [v4a], then
					// [v6a, v4a], then [v6b, v6a, v4a].
					if (hostAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
					{
						// Put ipv6 first.
						_connectAddresses.Insert(0, new ServiceEndpoint { address = hostAddress.ToString(), port = port });
					}
					else if (hostAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						_connectAddresses.Add(new ServiceEndpoint { address = hostAddress.ToString(), port = port });
					}
				}
			}

			_connectAddressIndex = 0;

			// A name that resolves only to other address families leaves the list empty. The
			// attempt then stops with the fields still editable and the dialog still open.
			if (_connectAddresses.Count == 0)
			{
				Debug.LogFormat("No addresses for connection.");
				return;
			}

			_hostAddressField.interactable = false;
			_gamePortField.interactable = false;
			_playerNameField.interactable = false;
			_passwordField.interactable = false;

			// The sanitized name is saved, while the raw trimmed name is what InternalConnect
			// sends below.
			_options.PlayerName = Util.SanitizeName(playerName);
			_options.Password = password;
			_options.LastServerAddress = address;
			_options.LastServerPort = port;
			AppManager.Instance.SaveOptions();

			// true keeps the dialog layer up, because the connecting dialog follows.
			HideConnectInfoDialog(true);

			ServiceEndpoint ep = _connectAddresses[_connectAddressIndex];
			InternalConnect(ep.address, ep.port, playerName, password, spectator);
		}

		/// <summary>
		/// Acts only during an attempt. It unlocks the fields, drops all staging listeners and
		/// cancels in staging. It then shows a cancel message for a LAN join, or the connect-info
		/// dialog for a typed address.
		/// </summary>
		public void CancelConnect()
		{
			if (!_isConnecting)
			{
				return;
			}

			_isConnecting = false;
			_isConnected = false;

			_hostAddressField.interactable = true;
			_gamePortField.interactable = true;
			_playerNameField.interactable = true;
			_passwordField.interactable = true;

			_staging.OnConnectFailed.RemoveListener(OnConnectFailedEvent);
			_staging.OnDisconnected.RemoveListener(OnDisconnectedEvent);
			_staging.OnJoinedGame.RemoveListener(OnJoinedGame);
			_staging.OnRemotePlayerJoinedGame.RemoveListener(OnRemotePlayerJoinedGame);
			_staging.OnRemotePlayerCanceledJoinGame.RemoveListener(OnRemotePlayerCanceledJoinGame);
			_staging.OnRemotePlayerSelectedCharacter.RemoveListener(OnRemotePlayerSelectedCharacter);
			_staging.OnRemotePlayerSelectedCharacterVariants.RemoveListener(OnRemotePlayerSelectedCharacterVariants);
			_staging.OnRemotePlayerReadyToStart.RemoveListener(OnRemotePlayerReadyToStart);
			_staging.OnRemotePlayerCancelReadyToStart.RemoveListener(OnRemotePlayerCancelReadyToStart);
			_staging.OnJoinedAsSpectator.RemoveListener(OnJoinedAsSpectator);
			_staging.OnSpectatorJoinedGame.RemoveListener(OnSpectatorJoinedGame);
			_staging.OnSpectatorLeftGame.RemoveListener(OnSpectatorLeftGame);
			_staging.OnStartGame.RemoveListener(OnStartGame);

			_staging.CancelConnect();

			HideConnectingDialog(true);
			if (AppManager.Instance.LanHostSelection != null)
			{
				Debug.LogFormat("Lan host selection is null");
				ShowConnectFailedDialog(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-Cancel"));
			}
			else
			{
				ShowConnectInfoDialog();
			}
		}

		/// <summary>
		/// Does nothing unless joined. Staging is told to disconnect before the listeners are
		/// removed. A typed connection then returns to the connect-info dialog and hides the lobby,
		/// while a LAN connection leaves this screen.
		/// </summary>
		public void Disconnect()
		{
			if (_isConnected)
			{
				_staging.Disconnect();

				_staging.OnConnectFailed.RemoveListener(OnConnectFailedEvent);
				_staging.OnDisconnected.RemoveListener(OnDisconnectedEvent);
				_staging.OnJoinedGame.RemoveListener(OnJoinedGame);
				_staging.OnRemotePlayerJoinedGame.RemoveListener(OnRemotePlayerJoinedGame);
				_staging.OnRemotePlayerCanceledJoinGame.RemoveListener(OnRemotePlayerCanceledJoinGame);
				_staging.OnRemotePlayerSelectedCharacter.RemoveListener(OnRemotePlayerSelectedCharacter);
				_staging.OnRemotePlayerSelectedCharacterVariants.RemoveListener(OnRemotePlayerSelectedCharacterVariants);
				_staging.OnRemotePlayerReadyToStart.RemoveListener(OnRemotePlayerReadyToStart);
				_staging.OnRemotePlayerCancelReadyToStart.RemoveListener(OnRemotePlayerCancelReadyToStart);
				_staging.OnJoinedAsSpectator.RemoveListener(OnJoinedAsSpectator);
				_staging.OnSpectatorJoinedGame.RemoveListener(OnSpectatorJoinedGame);
				_staging.OnSpectatorLeftGame.RemoveListener(OnSpectatorLeftGame);
				_staging.OnStartGame.RemoveListener(OnStartGame);

				_hostAddressField.interactable = true;
				_gamePortField.interactable = true;
				_playerNameField.interactable = true;
				_passwordField.interactable = true;

				_isConnecting = false;
				_isConnected = false;

				if (AppManager.Instance.LanHostSelection == null)
				{
					ShowConnectInfoDialog();

					_localPlayerArea.SetActive(false);
					_remotePlayersArea.SetActive(false);

					_backButtonLocalization.Key = "Menu";
				}
				else
				{
					AppManager.Instance.LanHostSelection = null;
					ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinInternetGame);
				}
			}
		}
		#endregion

		#region UI Interactions
		/// <summary>
		/// Sets _lastCheckResult at most once per INPUT_CHECK_INTERVAL unless forced. A literal IP
		/// passes without DNS; otherwise CheckAddressEntry decides, and its message is discarded.
		/// </summary>
		private void CheckValidAddress(string address, bool force = false)
		{
			if (force || (_lastCheck + INPUT_CHECK_INTERVAL) < Time.time)
			{ 
				// Address flexibility.
				System.Net.IPAddress addr;
				_lastCheckResult = System.Net.IPAddress.TryParse(address, out addr);
				if (!_lastCheckResult)
				{
					System.Net.IPHostEntry hostEntry;
					string message;
					_lastCheckResult = CheckAddressEntry(address, out hostEntry, out message);
				}
				_lastCheck = Time.time;
			}
			else
			{
				// Check again once the interval is over, for what has been typed since.
				CancelInvoke("CheckInputFields");
				Invoke("CheckInputFields", INPUT_CHECK_INTERVAL);
			}
		}
	
		/// <summary>
		/// Seconds between unforced address checks.
		/// </summary>
		private const float INPUT_CHECK_INTERVAL = 2.0f;
		private float _lastCheck;
		/// <summary>
		/// Result of the most recent check; between checks, CheckInputFields reads this possibly
		/// older value.
		/// </summary>
		private bool _lastCheckResult;

		/// <summary>
		/// Enables the connect button only when all three checks pass. The port must parse to
		/// 1..65534; TryParse leaves 0 on failure, which fails the check. The trimmed name must
		/// have at least 3 characters, and the address check must hold. Example: a port of "65535"
		/// or a name of "Al" keeps the button disabled.
		/// </summary>
		public void CheckInputFields()
		{
			bool isInputReady = true;

			int port;
			int.TryParse(_gamePortField.text, out port);
			isInputReady &= (port > 0) && (port < 65535);

			isInputReady &= (_playerNameField.text.Trim().Length > 2);

			string address = _hostAddressField.text.Trim();
			CheckValidAddress(address);
			isInputReady &= (_lastCheckResult);
		
			_connectDisconnectButton.interactable = isInputReady;
		}

		/// <summary>
		/// Each change to an input field re-evaluates the connect button.
		/// </summary>
		public void OnConnectValueChanged(string val)
		{
			CheckInputFields();
		}
		#endregion

		#region Event message handling
		/// <summary>
		/// Removes every staging listener. For a LAN join it then tries the next of the LAN host's
		/// endpoints and copies that endpoint into the fields. Other cases, and a LAN join with no
		/// endpoints left, show the failure dialog.
		/// </summary>
		private void OnConnectFailedEvent(string reason)
		{
			Debug.Log("Connection failed.");

			_staging.OnConnectFailed.RemoveListener(OnConnectFailedEvent);
			_staging.OnDisconnected.RemoveListener(OnDisconnectedEvent);
			_staging.OnJoinedGame.RemoveListener(OnJoinedGame);
			_staging.OnRemotePlayerJoinedGame.RemoveListener(OnRemotePlayerJoinedGame);
			_staging.OnRemotePlayerCanceledJoinGame.RemoveListener(OnRemotePlayerCanceledJoinGame);
			_staging.OnRemotePlayerSelectedCharacter.RemoveListener(OnRemotePlayerSelectedCharacter);
			_staging.OnRemotePlayerSelectedCharacterVariants.RemoveListener(OnRemotePlayerSelectedCharacterVariants);
			_staging.OnRemotePlayerReadyToStart.RemoveListener(OnRemotePlayerReadyToStart);
			_staging.OnRemotePlayerCancelReadyToStart.RemoveListener(OnRemotePlayerCancelReadyToStart);
			_staging.OnJoinedAsSpectator.RemoveListener(OnJoinedAsSpectator);
			_staging.OnSpectatorJoinedGame.RemoveListener(OnSpectatorJoinedGame);
			_staging.OnSpectatorLeftGame.RemoveListener(OnSpectatorLeftGame);
			_staging.OnStartGame.RemoveListener(OnStartGame);

			_isConnected = false;
			_isConnecting = false;

			if (AppManager.Instance.LanHostSelection != null)
			{
				// Try another address.
				++_connectAddressIndex;
				// Example: with 3 endpoints, the third failure raises the index to 3, which fails
				// this test and shows the failure dialog.
				if (_connectAddressIndex < AppManager.Instance.LanHostSelection.Endpoints.Count)
				{
					ServiceEndpoint ep = AppManager.Instance.LanHostSelection.Endpoints[_connectAddressIndex];
					_hostAddressField.text = ep.address;
					_gamePortField.text = ep.port.ToString();
					InternalConnect(ep.address, ep.port, _options.PlayerName,
						_options.Password, _options.Spectator);
				}
				else
				{
					HideConnectingDialog(true);

					Debug.LogFormat("Connect failed: {0}", reason);
					// reason becomes a localization key suffix. BadState and Other both map to the
					// generic Body text, so "Other" becomes "Dialog-Guest-ConnectFailed-Body".
					if (reason == "BadState" || reason == "Other")
					{
						reason = "Body";
					}
					ShowConnectFailedDialog(LocalizationManager.GetString(StringDomain.UI,
						"Dialog-Guest-ConnectFailed-" + reason));
				}
			}
			else
			{
				HideConnectingDialog(true);

				if (reason == "BadState" || reason == "Other")
				{
					reason = "Body";
				}
				ShowConnectFailedDialog(LocalizationManager.GetString(StringDomain.UI,
					"Dialog-Guest-ConnectFailed-" + reason));
				_hostAddressField.interactable = true;
				_gamePortField.interactable = true;
				_playerNameField.interactable = true;
				_passwordField.interactable = true;
			}
		}

		private void OnAuthenticatedEvent()
		{
			Debug.LogFormat("Connected to host... waiting for game state");
			_isConnected = true;
			_isConnecting = false;
		}

		/// <summary>
		/// Handles a lost connection. It removes the listeners, withdraws readiness, resets editing
		/// to slot 0 and unlocks the fields. It then swaps any connecting dialog for the
		/// disconnected notice.
		/// </summary>
		private void OnDisconnectedEvent()
		{
			Debug.Log("Disconnected from host.");
			_staging.OnConnectFailed.RemoveListener(OnConnectFailedEvent);
			_staging.OnDisconnected.RemoveListener(OnDisconnectedEvent);
			_staging.OnJoinedGame.RemoveListener(OnJoinedGame);
			_staging.OnRemotePlayerJoinedGame.RemoveListener(OnRemotePlayerJoinedGame);
			_staging.OnRemotePlayerCanceledJoinGame.RemoveListener(OnRemotePlayerCanceledJoinGame);
			_staging.OnRemotePlayerSelectedCharacter.RemoveListener(OnRemotePlayerSelectedCharacter);
			_staging.OnRemotePlayerSelectedCharacterVariants.RemoveListener(OnRemotePlayerSelectedCharacterVariants);
			_staging.OnRemotePlayerReadyToStart.RemoveListener(OnRemotePlayerReadyToStart);
			_staging.OnRemotePlayerCancelReadyToStart.RemoveListener(OnRemotePlayerCancelReadyToStart);
			_staging.OnJoinedAsSpectator.RemoveListener(OnJoinedAsSpectator);
			_staging.OnSpectatorJoinedGame.RemoveListener(OnSpectatorJoinedGame);
			_staging.OnSpectatorLeftGame.RemoveListener(OnSpectatorLeftGame);
			_staging.OnStartGame.RemoveListener(OnStartGame);
			_isConnected = false;
			_isConnecting = false;
			_localPlayerRow.ReadyToStart = false;
			_currentSlot = 0;
			// Skipped while _currentPlayer is -1, as for spectators or before any join, because
			// SetPlayerSlot takes a player index.
			if (_currentPlayer >= 0)
				_characterPickList.SetPlayerSlot(_currentPlayer, 0, _gameState);

			_hostAddressField.interactable = true;
			_gamePortField.interactable = true;
			_playerNameField.interactable = true;
			_passwordField.interactable = true;

			HideConnectingDialog(true);
			ShowDisconnectedDialog();

			_localPlayerArea.SetActive(false);
			_remotePlayersArea.SetActive(false);

			_backButtonLocalization.Key = "Menu";
		}

		/// <summary>
		/// Adopts the host's GameState and player index, then lays out the lobby with change events
		/// suppressed. Rows past NumberOfPlayers are hidden. Remote rows show a waiting label until
		/// their join event supplies a name. The local toggles and variant UI are filled from the
		/// state.
		/// </summary>
		private void OnJoinedGame(int playerIdx, GameState gameState)
		{
			_isConnected = true;
			_isConnecting = false;
			_gameState = gameState;
			_currentPlayer = playerIdx;

			++_suppressChangeEvents;

			_localPlayerArea.SetActive(true);
			// The local row is found by its child name, so this lookup depends on that exact name
			// in the scene.
			Transform tx = _localPlayerArea.transform.Find("Local Player Row");

			var localPlayerRow = tx.GetComponent<InetPlayerRow>();
			localPlayerRow.PlayerName = Util.SanitizeName(_playerNameField.text.Trim());

			_remotePlayersArea.SetActive(true);

			_localCharacterToggle.SetPlayerIndex(playerIdx);
			_localSecondCharacterToggle.SetPlayerIndex(playerIdx);

			for (int i = _gameState.NumberOfPlayers; i < _playerRows.Length; i++)
			{
				_playerRows[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < _gameState.NumberOfPlayers; i++)
			{
				_playerRows[i].gameObject.SetActive(i != _currentPlayer);

				// Remote players.
				if (i != _currentPlayer)
				{
					_playerRows[i].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI,
						"Staging-Network-Waiting-For-Player") + "</i>";
					_playerRows[i].CharacterRows[0].gameObject.SetActive(true);
					_playerRows[i].CharacterRows[0].CharacterId = _gameState.Players[i].Characters[0].Id;;
					_playerRows[i].CharacterRows[0].SetVariants(_gameState.Players[i].Characters[0].SelectedVariants);
				}
			}

			_localCharacterToggle.CharacterId = _gameState.Players[_currentPlayer].Characters[0].Id;

			if (_currentPlayer < 2)
				_localSecondCharacterToggle.CharacterId = _playerRows[_currentPlayer].CharacterRows[_currentPlayer].CharacterId;

			// Slot 1 is used only in two-player games, so each remote row's second character and
			// the local second toggle are shown only then.
			if (_gameState.NumberOfPlayers == 2)
			{
				// Display the second character for both players.
				for (int i = 0; i < 2; i++)
				{
					if (i != _currentPlayer)
					{
						_playerRows[i].CharacterRows[1].gameObject.SetActive(true);
						_playerRows[i].CharacterRows[1].CharacterId = _gameState.Players[i].Characters[1].Id;
						_playerRows[i].CharacterRows[1].SetVariants(_gameState.Players[i].Characters[1].SelectedVariants);
					}
				}

				_localSecondCharacterToggle.gameObject.SetActive(true);
				_localSecondCharacterToggle.CharacterId = _gameState.Players[_currentPlayer].Characters[1].Id;
				_localSecondCharacterToggle.GetComponent<Toggle>().interactable = true;

				var toggle = _localCharacterToggle.GetComponent<Toggle>();
				toggle.interactable = true;

				SetupLocalCharacterVariantDisplay(1);
			}

			SetupVariantChoices(_gameState.Players[_currentPlayer].Characters[_currentSlot].Id);
			SetupLocalCharacterVariantDisplay(0);

			_characterPickList.InitializeCharacterOptions();
			_characterPickList.SetPlayerSlot(_currentPlayer, _currentSlot, _gameState);

			// false also closes the dialog layer, since no other dialog follows a successful join.
			HideConnectingDialog(false);

			// The back button now reads as a disconnect action, matching OnBackButton's connected
			// branch.
			_backButtonLocalization.Key = "Join-Direct-Disconnect-Label";

			--_suppressChangeEvents;
		}

		private void OnCharactersSelected(int playerIdx, List<int> characters)
		{
		}

		/// <summary>
		/// Also handles the host's echo of the local player's own picks, in which case it updates
		/// the local toggles. In every case the pick list is re-synced for the slot being edited.
		/// </summary>
		private void OnRemotePlayerSelectedCharacter(int playerIdx, int slot, CharacterId characterId)
		{
			++_suppressChangeEvents;

			_playerRows[playerIdx].CharacterRows[slot].CharacterId = characterId;

			_characterPickList.SetPlayerSlot(_currentPlayer, _currentSlot, _gameState);

			if (playerIdx == _currentPlayer)
			{
				if (slot == 0)
				{
					_localCharacterToggle.CharacterId = characterId;
				}
				else
				{
					_localSecondCharacterToggle.CharacterId = characterId;
				}
				if (slot == _currentSlot)
				{
				}
			}

			--_suppressChangeEvents;
		}

		/// <summary>
		/// For the local player, only the slot being edited is rebuilt from _gameState. Remote
		/// players' rows are updated from the given list.
		/// </summary>
		private void OnRemotePlayerSelectedCharacterVariants(int playerIdx, int slot, CharacterId characterId, List<int> variants)
		{
			++_suppressChangeEvents;

			if (playerIdx == _currentPlayer)
			{
				if (slot == _currentSlot)
				{
					SetupVariantChoices(characterId);
				}
			}
			else
			{
				_playerRows[playerIdx].CharacterRows[slot].SetVariants(variants);
			}

			--_suppressChangeEvents;
		}

		private void OnReceiveChat(int playerIdx, string msg)
		{
		}

		/// <summary>
		/// The name sent by the host is sanitized before display, as the local name is.
		/// </summary>
		private void OnRemotePlayerJoinedGame(int playerIdx, string playerName)
		{
			_playerRows[playerIdx].PlayerName = Util.SanitizeName(playerName);
		}

		/// <summary>
		/// Puts the row back to the italic waiting label shown before anyone joined that index.
		/// </summary>
		private void OnRemotePlayerCanceledJoinGame(int playerIdx)
		{
			_playerRows[playerIdx].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI,
				"Staging-Network-Waiting-For-Player") + "</i>";
		}

		// Joined an in-progress game as spectator.
		private void OnJoinedAsSpectator(GameState gameState)
		{
			Debug.Log("Joined as spectator.");
			// _currentPlayer is set to -1, so every player row is shown as remote, the local area
			// stays hidden and there is no editable slot.
			_isConnected = true;
			_isConnecting = false;
			_gameState = gameState;
			_currentPlayer = -1;

			++_suppressChangeEvents;

			_localPlayerArea.SetActive(false);
			_remotePlayersArea.SetActive(true);

			for (int i = _gameState.NumberOfPlayers; i < _playerRows.Length; i++)
			{
				_playerRows[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < _gameState.NumberOfPlayers; i++)
			{
				// Remote players.
				_playerRows[i].gameObject.SetActive(true);
				_playerRows[i].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI,
					"Staging-Network-Waiting-For-Player") + "</i>";
				_playerRows[i].CharacterRows[0].gameObject.SetActive(true);
				_playerRows[i].CharacterRows[0].CharacterId = _gameState.Players[i].Characters[0].Id;
				_playerRows[i].CharacterRows[0].SetVariants(_gameState.Players[i].Characters[0].SelectedVariants);
			}

			if (_gameState.NumberOfPlayers == 2)
			{
				// Display the second character for both players.
				for (int i = 0; i < 2; i++)
				{
					// _currentPlayer is -1 here, so this test passes for both players.
					if (i != _currentPlayer)
					{
						_playerRows[i].CharacterRows[1].gameObject.SetActive(true);
						_playerRows[i].CharacterRows[1].CharacterId = _gameState.Players[i].Characters[1].Id;
						_playerRows[i].CharacterRows[1].SetVariants(_gameState.Players[i].Characters[1].SelectedVariants);
					}
				}
			}

			HideConnectingDialog(false);

			_backButtonLocalization.Key = "Join-Direct-Disconnect-Label";

			--_suppressChangeEvents;
		}

		private void OnSpectatorJoinedGame(string name)
		{
		}

		private void OnSpectatorLeftGame(string name)
		{
		}

		#region Play
		private void OnStartGame()
		{
			GameStarting();
		}

		/// <summary>
		/// Remote readiness only changes the row display; the local ready state goes out through
		/// OnReadyButton.
		/// </summary>
		private void OnRemotePlayerReadyToStart(int playerIdx)
		{
			_playerRows[playerIdx].ReadyToStart = true;
		}

		private void OnRemotePlayerCancelReadyToStart(int playerIdx)
		{
			_playerRows[playerIdx].ReadyToStart = false;
		}
		#endregion
		#endregion

		#region Toggle variants editing
		/// <summary>
		/// Copies the stored variant list for a slot onto that slot's local toggle; it needs a
		/// joined player index.
		/// </summary>
		private void SetupLocalCharacterVariantDisplay(int slot)
		{
			var variants = _gameState.Players[_currentPlayer].Characters[slot].SelectedVariants;
			if (slot == 0)
			{
				_localCharacterToggle.SetVariants(variants);
			}
			else
			{
				_localSecondCharacterToggle.SetVariants(variants);
			}
		}

		/// <summary>
		/// Rebuilds the variant toggles for the given character, reusing existing toggle objects
		/// and cloning the template only for extra variants. The section is hidden when the
		/// character is Undefined or has no variants. Example: 3 existing toggles and a 5-variant
		/// deck reuse toggles 0-2 and create 3-4; a 2-variant deck reuses 0-1 and hides toggle 2.
		/// </summary>
		private void SetupVariantChoices(CharacterId characterId)
		{
			++_suppressChangeEvents;
			AppManager app = AppManager.Instance;

			// The order of these tests matters: Undefined is checked before it could be used as an
			// index into CharacterDecks.
			bool hasVariants = (characterId != CharacterId.Undefined) &&
				StaticData.CharacterDecks[(int)characterId].Variants != null &&
					StaticData.CharacterDecks[(int)characterId].Variants.Length > 0;
			_variantSection.gameObject.SetActive(hasVariants);

			if (hasVariants)
			{
				CharacterDeck deck = StaticData.CharacterDecks[(int)characterId];

				// Create toggles as necessary
				ToggleWithLabel[] toggles = new ToggleWithLabel[Math.Max(deck.Variants.Length,
					_variantToggles.Toggles != null ? _variantToggles.Toggles.Length : 0)];

				// Existing toggles - reconfigure
				if (_variantToggles.Toggles != null)
				{
					for (int i = 0; i < _variantToggles.Toggles.Length; i++)
					{
						string key = deck.StringKey + "-Variant-" + i + "-Title";

						// set existing item
						toggles[i] = _variantToggles.Toggles[i];
						// Listeners are removed first, so a reused toggle never keeps a handler
						// from an earlier character; hidden toggles get none back.
						toggles[i].Toggle.onValueChanged.RemoveAllListeners();
						if (i < deck.Variants.Length)
						{
							// Variants whose products are not authorized stay visible but cannot
							// be toggled.
							toggles[i].Toggle.interactable = app.IsAuthorized(deck.Variants[i].Products);
							toggles[i].Label.Key = key;
							toggles[i].Label.Localize();
							toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
							// isOn is set while _suppressChangeEvents is raised, so
							// OnVariantToggled ignores the callback this fires.
							toggles[i].Toggle.isOn = (_gameState.Players[_currentPlayer].Characters[_currentSlot].
								SelectedVariants.Contains(i));
						}
						toggles[i].gameObject.SetActive(i < deck.Variants.Length);
					}
				}
				// New toggles - create
				for (int i = (_variantToggles.Toggles != null ? _variantToggles.Toggles.Length : 0); i < deck.Variants.Length; i++)
				{
					string key = deck.StringKey + "-Variant-" + i + "-Title";

					toggles[i] = Instantiate<ToggleWithLabel>(_variantToggleTemplate,
						_variantToggles.Content.transform);
					toggles[i].gameObject.SetActive(true);
					toggles[i].Toggle.interactable = app.IsAuthorized(deck.Variants[i].Products);
					toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
					toggles[i].Label.Key = key;
					toggles[i].Toggle.isOn = (_gameState.Players[_currentPlayer].Characters[_currentSlot].
						SelectedVariants.Contains(i));
				}
				// The array length is the larger of the variant count and the existing toggle
				// count, so it never shrinks.
				_variantToggles.Toggles = toggles;
				for (int i = deck.Variants.Length; i < _variantToggles.Toggles.Length; i++)
				{
					_variantToggles.Toggles[i].gameObject.SetActive(false);
				}
			}
			--_suppressChangeEvents;
		}

		/// <summary>
		/// Ignores the passed value and rebuilds SelectedVariants from the state of every active
		/// toggle. It then sends the whole list to staging and refreshes the local display.
		/// Example: a stored [1] with toggles 0 and 2 on and toggle 1 off becomes [1, 0], then [0],
		/// then [0, 2].
		/// </summary>
		public void OnVariantToggled(bool isOn)
		{
			// Skipped while the code itself is setting toggles, so only user changes reach
			// staging.
			if (_suppressChangeEvents > 0)
			{
				return;
			}

			var variantToggles = _variantToggles;
			var character = _gameState.Players[_currentPlayer].Characters[_currentSlot];
			for (int i = 0; i < variantToggles.Toggles.Length; i++)
			{
				if (variantToggles.Toggles[i].gameObject.activeSelf && variantToggles.Toggles[i].Toggle.isOn)
				{
					if (!character.SelectedVariants.Contains(i))
					{
						character.SelectedVariants.Add(i);
					}
				}
				else if (character.SelectedVariants.Contains(i))
				{
					character.SelectedVariants.Remove(i);
				}
			}
			_staging.SelectCharacterVariants(_currentSlot, _gameState.Players[_currentPlayer].Characters[_currentSlot].Id,
				_gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants);
			SetupLocalCharacterVariantDisplay(_currentSlot);
		}
		#endregion

		#region Dialogs
		/// <summary>
		/// Acts only if the connecting dialog is hidden. If the layer was off, the cover is made
		/// transparent at once, so it fades up from clear instead of from its last alpha.
		/// </summary>
		private void ShowConnectingDialog()
		{
			if (!_connectingDialog.gameObject.activeSelf)
			{
				if (!_dialogLayer.gameObject.activeSelf)
				{
					_dialogLayer.gameObject.SetActive(true);
					_dialogCover.CrossFadeAlpha(0.0f, 0.0f, true);
				}

				_dialogCover.gameObject.SetActive(true);
				_dialogCover.CrossFadeAlpha(0xE0 / 255.0f, _dialogPopTime, true);

				// Setup pop to dialog
				_connectingDialog.gameObject.SetActive(true);
				LeanTween.scale(_connectingDialog.gameObject, Vector3.one, _dialogPopTime);
			}
		}

		/// <summary>
		/// hasFollowingDialog true leaves the layer and cover up for the next dialog. false fades
		/// the cover and turns the layer off once the shrink animation ends.
		/// </summary>
		private void HideConnectingDialog(bool hasFollowingDialog)
		{
			if (_connectingDialog.gameObject.activeSelf)
			{
				if (!hasFollowingDialog)
				{
					_dialogCover.CrossFadeAlpha(0.0f, _dialogPopTime, true);
					LeanTween.scale(_connectingDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
						_connectingDialog.gameObject.SetActive(false);
						_dialogLayer.gameObject.SetActive(false);
					});
				}
				else
				{
					LeanTween.scale(_connectingDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
						_connectingDialog.gameObject.SetActive(false);
					});
				}
			}
		}

		private void ShowDisconnectedDialog()
		{
			if (!_dialogLayer.gameObject.activeSelf)
			{
				_dialogLayer.gameObject.SetActive(true);
				_dialogCover.CrossFadeAlpha(0.0f, 0.0f, true);
			}

			_dialogCover.gameObject.SetActive(true);
			_dialogCover.CrossFadeAlpha(0xE0 / 255.0f, _dialogPopTime, true);

			// Setup pop to dialog
			_disconnectedDialog.gameObject.SetActive(true);
			// Scale is reset to zero before tweening to one, so the dialog pops in from nothing
			// each time.
			_disconnectedDialog.localScale = Vector3.zero;
			LeanTween.scale(_disconnectedDialog.gameObject, Vector3.one, _dialogPopTime);
		}

		/// <summary>
		/// done runs only after the shrink completes and the layer is off, so whatever comes next
		/// starts on a cleared layer.
		/// </summary>
		private void HideDisconnectedDialog(Action done)
		{
			_dialogCover.CrossFadeAlpha(0.0f, _dialogPopTime, true);
			LeanTween.scale(_disconnectedDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
				_disconnectedDialog.gameObject.SetActive(false);
				_dialogLayer.gameObject.SetActive(false);
				done();
			});
		}

		/// <summary>
		/// A LAN join leaves through OnBackButton once the dialog is hidden; a typed connection
		/// hides the lobby and reopens the connect-info dialog.
		/// </summary>
		public void OnConfirmDisconnectedDialog()
		{
			if (AppManager.Instance.LanHostSelection != null)
			{
				HideDisconnectedDialog(OnBackButton);
			}
			else
			{
				_localPlayerArea.SetActive(false);
				_remotePlayersArea.SetActive(false);
				HideDisconnectedDialog(ShowConnectInfoDialog);
			}
		}

		private void ShowConnectFailedDialog(string contentString)
		{
			if (!_dialogLayer.gameObject.activeSelf)
			{
				_dialogLayer.gameObject.SetActive(true);
				_dialogCover.CrossFadeAlpha(0.0f, 0.0f, true);
			}

			_dialogCover.gameObject.SetActive(true);
			_dialogCover.CrossFadeAlpha(0xE0 / 255.0f, _dialogPopTime, true);

			// Setup pop to dialog
			_connectFailedDialog.gameObject.SetActive(true);
			_connectFailedDialog.transform.localScale = Vector3.zero;
			// The message text is set before the pop, so the dialog never shows the previous
			// content.
			_connectFailedDialog.Content.text = contentString;
			LeanTween.scale(_connectFailedDialog.gameObject, Vector3.one, _dialogPopTime);
		}

		private void HideConnectFailedDialog(Action done)
		{
			_dialogCover.CrossFadeAlpha(0.0f, _dialogPopTime, true);
			LeanTween.scale(_connectFailedDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
				_connectFailedDialog.gameObject.SetActive(false);
				_dialogLayer.gameObject.SetActive(false);
				done();
			});
		}

		/// <summary>
		/// Same routing as the disconnected dialog: LAN joins leave through OnBackButton, and typed
		/// connections return to the connect-info dialog.
		/// </summary>
		public void OnConfirmConnectFailedDialog()
		{
			if (AppManager.Instance.LanHostSelection != null)
			{
				HideConnectFailedDialog(OnBackButton);
			}
			else
			{
				HideConnectFailedDialog(ShowConnectInfoDialog);
			}
		}

		/// <summary>
		/// The connect-info dialog is shown without the dim cover; the cover fades out and is
		/// deactivated when that fade ends.
		/// </summary>
		public void ShowConnectInfoDialog()
		{
			if (!_dialogLayer.gameObject.activeSelf)
			{
				_dialogLayer.gameObject.SetActive(true);
			}

			LeanTween.alpha(_dialogCover.gameObject, 0.0f, _dialogPopTime).setOnComplete(() => {
				_dialogCover.gameObject.SetActive(false);
			});

			// Setup pop to dialog
			_connectInfoDialog.gameObject.SetActive(true);
			_connectInfoDialog.localScale = Vector3.zero;
			LeanTween.scale(_connectInfoDialog.gameObject, Vector3.one, _dialogPopTime);
		}

		/// <summary>
		/// Acts only if the dialog is visible; Connect passes true because the connecting dialog
		/// follows.
		/// </summary>
		public void HideConnectInfoDialog(bool hasFollowingDialog)
		{
			if (_connectInfoDialog.gameObject.activeSelf)
			{
				if (!hasFollowingDialog)
				{
					_dialogCover.CrossFadeAlpha(0.0f, _dialogPopTime, true);
					LeanTween.scale(_connectInfoDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
						_connectInfoDialog.gameObject.SetActive(false);
						_dialogLayer.gameObject.SetActive(false);
					});
				}
				else
				{
					LeanTween.scale(_connectInfoDialog.gameObject, Vector3.zero, _dialogPopTime).setOnComplete(() => {
						_connectInfoDialog.gameObject.SetActive(false);
					});
				}
			}
		}
		#endregion
	}
}
