/*
 * Runs the host's side of a networked game lobby: it edits the hosting options, starts and stops a
 * ServerStaging host, and tracks remote players as they join, pick characters and variants, and
 * mark themselves ready. Start, and then OnEnable on later visits, call InitUI, which resets every
 * tracker and shows the setup panel. StartHosting copies the inputs into the shared
 * NetworkGameOptions and subscribes to staging events. It may also join the host as a local
 * player. Update pumps the staging queue every frame, and OnMessageReceived routes each payload to
 * a handler that updates the shared join and ready arrays and the player count. The onward button
 * and automatic start both require a full game, every player ready and HarryOrRandomSelected.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.StagingOnlineDirectScreen
{
  public class ScreenManager : MonoBehaviour
  {
    /// <summary>
    /// Duration in seconds of both the cover fade and the scale tween used to show and hide the
    /// Harry dialog.
    /// </summary>
    [SerializeField] private float _dialogPopTime = 0.2f;

    /// <summary>
    /// Owns the hosting session for this screen. InitUI initializes it, StartHosting and
    /// StopHosting open and close hosting, and OnDisable shuts it down.
    /// </summary>
    private ServerStaging _staging = new ServerStaging();

    // Player readiness, join status
    private bool[] _readyPlayers = new bool[Constants.MaxPlayers];
    /// <summary>
    /// Both arrays are indexed by network player index and sized for Constants.MaxPlayers, but only
    /// the first _gameState.NumberOfPlayers entries are ever read. _joinedPlayers keeps a duplicate
    /// join or cancel from changing _currentPlayerCount twice.
    /// </summary>
    private bool[] _joinedPlayers = new bool[Constants.MaxPlayers];

    // Various player index tracking
    private int _currentPlayer = 0;
    /// <summary>
    /// Character slot being edited. It is 0 or 1, and slot 1 only exists in two-player games.
    /// </summary>
    private int _currentSlot = 0;
    /// <summary>
    /// Number of occupied player seats, counting the local host when it joins. OnOnwardButton
    /// compares it with NumberOfPlayers.
    /// </summary>
    private int _currentPlayerCount = 0;
    private int _hostPlayerIdx = -1; // If passive host, this is -1 even though _isHosting is true

    /// <summary>
    /// Taken from Session.Instance in InitUI, and shared with the staging object and the character
    /// pick list.
    /// </summary>
    private GameState _gameState;

    [SerializeField][Header("Modes")]
    private RectTransform _hostingActiveContent;
    [SerializeField]
    private RectTransform _hostingSetupContent;

    [Header("Common Fields")]
    [SerializeField][Space(10)]
    private Button _onwardButton;

    // -----------------------------------------------------------------------------
    // All the menu elements for 'hosting active'
    // -----------------------------------------------------------------------------
    [Space(10)]
    [SerializeField][Header("Hosting Active Content")]
    private TMPro.TextMeshProUGUI _difficultyDisplay;
    [SerializeField]
    private BookDeckDisplay _bookDeckDisplay;
    // For online games only
    [SerializeField]
    private GameObject _gameIdSection;
    [SerializeField]
    private TMPro.TextMeshProUGUI _advertisedGameId;

    [SerializeField][Header("Local Character Selection")]
    private InetPlayerRow _localPlayerRow;
    [SerializeField]
    private EditCharacterButton[] _localPlayerCharacterToggles;
    [SerializeField]
    private CharacterPickList _characterPickList;
    [SerializeField]
    private ToggleWithLabel _variantToggleTemplate;
    [SerializeField]
    private RectTransform _variantSection;
    [SerializeField]
    private CharacterVariantSection _variantToggles;

    [SerializeField][Header("Remote Characters")]
    private InetPlayerRow[] _playerRows;

    // -----------------------------------------------------------------------------
    // All the menu elements for 'hosting setup'
    // -----------------------------------------------------------------------------
    [SerializeField][Header("Hosting Setup Content")]
    [Space(10)]
    private GameObject _gameNameArea;
    [SerializeField]
    private TMPro.TMP_InputField _gameNameInput;
    [SerializeField]
    private GameObject _playerNameArea;
    [SerializeField]
    private TMPro.TMP_InputField _playerNameInput;
    [SerializeField]
    private TMPro.TMP_InputField _gamePortInput;
    [SerializeField]
    private GameObject _passwordArea;
    [SerializeField]
    private TMPro.TMP_InputField _passwordInput;
    [SerializeField]
    private Button _startHostingButton;
    [SerializeField]
    private Toggle _spectatorToggle;
    [SerializeField]
    private TMPro.TMP_InputField _spectatorPasswordInput;
    [SerializeField]
    private Toggle _passiveHostToggle;
    [SerializeField]
    private LocalizedText _passiveHostDescription;
    [SerializeField]
    private RectTransform _hostInstructionsText;
    [SerializeField]
    private GameObject _networkUnavailableDialog;

    [SerializeField][Space(10)]
    [Header("Dialogs")]
    private GameObject _dialogLayer;
    [SerializeField]
    private Image _dialogCover;
    [SerializeField]
    private Transform _harryDialog;

    // The options that control this menu
    private MIMELIO.Data.NetworkGameOptions _options;

    // If suppress is > 0, all on-change events are ignored
    private int _suppressChangeEvents = 0;

    // States
    private bool _isHosting = false;
    /// <summary>
    /// Set in StartHosting only when the passive-host toggle is both visible and on. A full ready
    /// lobby then starts itself instead of waiting for the onward button.
    /// </summary>
    private bool _startAutomaticallyWhenReady = false;
    /// <summary>
    /// Lets OnEnable skip its first call, which Unity makes before Start, so InitUI and the
    /// back-button registration run exactly once per enable.
    /// </summary>
    private bool _started = false;

    private void Awake()
    {
      _hostPlayerIdx = -1;
    }

    private void Update()
    {
      // Drained once per frame, so the staging event handlers below run during this component's
      // Update.
      _staging.PumpMessageQueue();
    }

    private void OnEnable()
    {
      // Only on subsequent times through the menu
      if (_started)
      {
        // Re-registers the handler that OnDisable removed last time this screen was hidden.
        AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        InitUI();
      }
    }

    /// <summary>
    /// Returns the screen to the hosting-setup state. It reloads options and session state, clears
    /// all join and ready tracking, fills the inputs from saved options, and blocks onward until
    /// players are ready.
    /// </summary>
    private void InitUI()
    {
      // Writing to the inputs and toggles below can fire their change handlers. Raising the
      // counter makes those handlers return early, so they don't write half-loaded values back
      // into _options.
      _suppressChangeEvents++;

      Session session = Session.Instance;
      _options = AppManager.Instance.Options.NetworkGameOptions;
      _gameState = session.GameState;

      // ---------------------------------------
      // Staging area online multiplayer setup
      // ---------------------------------------
      _staging.Initialize(Application.version);
      _staging.SetGameState(_gameState);
      for (int i = 0; i < _playerRows.Length; i++)
      {
        // Shows one remote row per seat in this game. For example, with 3 players, rows 0 to 2 are
        // shown and the rest are hidden, and each row is reset to a localized "waiting"
        // placeholder in italics.
        _playerRows[i].gameObject.SetActive(i < _gameState.NumberOfPlayers);
        _playerRows[i].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI, "Staging-Network-Waiting-For-Player") + "</i>";
        _playerRows[i].ReadyToStart = false;
      }

      // The second local character toggle only exists in two-player games, where each player
      // controls two characters.
      _localPlayerCharacterToggles[1].gameObject.SetActive(_gameState.NumberOfPlayers == 2);

      if (_gameState.NumberOfPlayers == 2)
      {
        _localPlayerCharacterToggles[1].GetComponent<Toggle>().interactable = true;

        for (int i = 0; i < 2; i++)
        {
          _playerRows[i].CharacterRows[1].gameObject.SetActive(true);
        }
      }

      _localPlayerRow.ReadyToStart = false;

      for (int i = 0; i < _readyPlayers.Length; i++)
      {
        _readyPlayers[i] = false;
      }

      for (int i = 0; i < _joinedPlayers.Length; i++)
      {
        _joinedPlayers[i] = false;
      }

      _currentPlayerCount = 0;
      _isHosting = false;

      _passwordInput.text = _options.Password;
      _gameNameInput.text = _options.HostedGameName;
      // The port is stored as an int, and concatenating it with an empty string turns it into text
      // for the input.
      _gamePortInput.text = "" + _options.HostedGamePort;

      // Prioritize authenticated user's name, if known
      if (Social.Active != null)
      {
        // An authenticated platform user's name takes precedence over the saved player name.
        _playerNameInput.text = Social.Active.localUser.authenticated ? Social.Active.localUser.userName : _options.PlayerName;
      }
      else
      {
        _playerNameInput.text = _options.PlayerName;
      }

      _hostingSetupContent.gameObject.SetActive(true);
      _hostingActiveContent.gameObject.SetActive(false);

      if (_gameState.GameType == GameType.Lan)
      {
        _hostInstructionsText.gameObject.SetActive(false);
      }

      if (_gameState.GameType == GameType.Online)
      {
        // For online games, the password field is only shown when the saved options mark the game
        // as private.
        _passwordArea.SetActive(_options.PrivateGame);
      }

      _spectatorToggle.isOn = _options.AllowSpectators;
      _spectatorPasswordInput.text = _options.SpectatorPassword;
      _spectatorPasswordInput.interactable = _options.AllowSpectators;
      _passiveHostToggle.isOn = _options.PassiveHost;
      _passiveHostDescription.Key = _options.PassiveHost ? "Staging-Passive-Host-Enabled-Desc" : "Staging-Passive-Host-Disabled-Desc";
      // Online games hide the game and player name fields. RefreshStartHostingButtonState does not
      // require those names for online games.
      _gameNameArea.SetActive(_gameState.GameType != GameType.Online);
      _playerNameArea.SetActive(_gameState.GameType != GameType.Online);

      _gameIdSection.SetActive(false);
      _advertisedGameId.text = LocalizationManager.GetString(StringDomain.UI, "Staging-Online-Network-GameId-Waiting");

      _suppressChangeEvents--;

      // Called only after the counter is lowered, because the method returns early while change
      // events are suppressed.
      RefreshStartHostingButtonState();

      // ---------------------------------------
      // Internet check
      // ---------------------------------------
      if (Application.internetReachability == NetworkReachability.NotReachable)
      {
        Debug.Log("Network is not reachable.");
        // Without a network connection, the setup panel is hidden and replaced by the unavailable
        // dialog, so hosting cannot be started.
        _hostingSetupContent.gameObject.SetActive(false);
        _networkUnavailableDialog.SetActive(true);
      }
      else
      {
        _networkUnavailableDialog.SetActive(false);
      }

      // You cannot proceed until everything's ready to go
      _onwardButton.interactable = false;
    }

    private void Start()
    {
      // The first enable skips this work in OnEnable, so Start does the first registration and UI
      // setup.
      AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
      _started = true;
      InitUI();
    }

     private void OnDisable()
    {
      // Tears down staging whenever the screen is hidden. InitUI initializes it again on the next
      // enable.
      _staging.Shutdown();
      AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
    }

   private void BackButtonHandler()
    {
      OnBackButton();
    }

    public void OnBackButton()
    {
      // While hosting, back only stops hosting and returns to the setup panel. A second press then
      // leaves the screen.
      if (_isHosting)
      {
        StopHosting(true);
      }
      else
      {
        // Disowns everything in the session, but does not dismiss current game
        AppManager.Instance.DestroySession();
        ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.SetupGame);
      }
    }

    /// <summary>
    /// Start is refused unless every seat is filled, a Harry or random choice is made, and all
    /// seats are ready. Reaching this method is not enough, because the local ready toggle and
    /// remote ready messages can both call it.
    /// </summary>
    public void OnOnwardButton()
    {
      if (_currentPlayerCount != _gameState.NumberOfPlayers)
      {
        Debug.LogFormat("Cannot start: not enough players({0} / {1})", _currentPlayerCount, _gameState.NumberOfPlayers);
        return;
      }
      if (!_gameState.HarryOrRandomSelected)
      {
        // When the only missing condition is the Harry selection, the dialog tells the user.
        ShowHarryDialog();
        Debug.LogFormat("Cannot start: No Harry or random selected");
        return;
      }

      // Verify that all players are ready.
      if (AreAllPlayersReady)
      {
        // Unsubscribing before StartGame means no staging message that arrives during the fade
        // reaches this screen's handlers.
        _staging.OnMessageReceivedFromPlayer -= OnMessageReceived;
        _staging.OnAdvertisedGameId -= OnAdvertisedGameId;
        _staging.StartGame(_currentPlayer);
        ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
      }
      else
      {
        Debug.LogFormat("Cannot start: Not all player are ready");
        // Logs each unready seat. For example, with 3 players and only seat 1 not ready, it prints
        // "Player 1 is not ready."
        for (int i = 0; i < _gameState.NumberOfPlayers; i ++)
        {
          if (!_readyPlayers[i])
          {
            Debug.LogFormat("Player {0} is not ready.", i);
          }
        }
      }
    }

    /// <summary>
    /// Records which slot the local player is editing, points the picker at it and rebuilds the
    /// variant toggles for the character already in that slot.
    /// </summary>
    public void OnSlotChange(int playerIndex, int slotIndex)
    {
      _currentSlot = slotIndex;

      _characterPickList.SetPlayerSlot(playerIndex, slotIndex, _gameState);

      SetupVariantChoices(_gameState.Players[_currentPlayer].Characters[_currentSlot].Id);
    }

    /// <summary>
    /// Applies a local character pick to the current slot and sends it to peers. If sending fails,
    /// the old choice is restored. If it succeeds, the slot's variants are cleared, the local ready
    /// mark drops, and the variant UI is rebuilt.
    /// </summary>
    public void OnCharacterSelectionChange(CharacterId characterId)
    {
      // Cache the selection so we can undo it in the picker if the network message fails
      CharacterId cachedCharacterSelection = _gameState.Players[_currentPlayer].Characters[_currentSlot].Id;
      // This keeps a reference to the old list object. The next lines assign a new list rather
      // than clearing this one, so the reference stays valid for the rollback.
      List<int> cachedVariantSelection = _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants;

      // Update local state, clear variant selection
      _gameState.Players[_currentPlayer].Characters[_currentSlot].Id = characterId;
      _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants = new List<int>();

      // Transmit to network peers
      bool sendStatus = _staging.LocalUser_SelectCharacter(characterId, _currentSlot);
      // A failed send leaves the game state and picker as they were before this call.
      if (!sendStatus)
      {
        // Revert local state back to cached values
        _gameState.Players[_currentPlayer].Characters[_currentSlot].Id = cachedCharacterSelection;
        _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants = cachedVariantSelection;

        // Tell picker to fix itself
        _characterPickList.SetPlayerSlot(_currentPlayer, _currentSlot, _gameState);
        return;
      }

      // Show the character portrait in the picker, set the ready toggle
      _localPlayerCharacterToggles[_currentSlot].CharacterId = characterId;
      // Changing characters clears the ready indicator on the local row, so the player has to
      // confirm again.
      _localPlayerRow.ReadyToStart = false;

      // Send this as well
      _staging.LocalUser_SetCharacterVariants(characterId, _currentSlot, new List<int>());

      // Set the variant picker for this character
      SetupVariantChoices(characterId);

      // Add the variants to the portrait display
      SetupLocalCharacterVariantDisplay(_currentSlot);

      // If we are solo player, we have to pick a second one.
      if (_gameState.NumberOfPlayers == 2 && characterId != CharacterId.Undefined)
      {
        // In a two-player game on one device, picking a character for one slot turns on the other
        // slot's toggle if that slot is still Undefined. The |= never turns an already-on toggle
        // off. For example, after filling slot 0 while slot 1 is empty, slot 1's toggle becomes
        // on.
        CharacterId otherCharacterId;
        Toggle otherToggle;
        if (_currentSlot == 0)
        {
          otherToggle = _localPlayerCharacterToggles[1].Toggle;
          otherCharacterId = _localPlayerCharacterToggles[1].CharacterId;
        }
        else
        {
          otherToggle = _localPlayerCharacterToggles[0].Toggle;    // 2P game on one device, so pick the other player
          otherCharacterId = _localPlayerCharacterToggles[0].CharacterId;
        }
        otherToggle.isOn |= otherCharacterId == CharacterId.Undefined;
      }
    }

    /// <summary>
    /// Handles the local player's ready toggle. The local state is written to seat 0 of
    /// _readyPlayers, and peers are notified either way.
    /// </summary>
    public void OnToggleReady(bool isReady)
    {
      _readyPlayers[0] = isReady;

      if (isReady)
      {
        _staging.LocalUser_Ready();

        // This is the same gate as OnReadyToStart. In a passive-host game the lobby starts at
        // once; otherwise the onward button is enabled.
        if (AreAllPlayersReady && _gameState.HarryOrRandomSelected)
        {
          if (_startAutomaticallyWhenReady)
          {
            OnOnwardButton();
          }
          else
          {
            _onwardButton.interactable = true;
          }
        }
      }
      else
      {
        _staging.LocalUser_CancelReady();
        // Un-readying always disables onward, even if the button was never enabled.
        _onwardButton.interactable = false;
      }
    }

    /// <summary>
    /// Fades the cover out and shrinks the dialog. The layer is deactivated only when the scale
    /// tween finishes, so the dialog stays visible while it animates.
    /// </summary>
    public void HideHarryDialog()
    {
      _dialogCover.CrossFadeAlpha(0, _dialogPopTime, true);

      LeanTween
          .scale(_harryDialog.gameObject, Vector3.zero, _dialogPopTime)
          .setOnComplete(() =>
          {
            _dialogLayer.gameObject.SetActive(false);
          });
    }

    /// <summary>
    /// Switches between passive hosting, where the host does not play, and joining the game as a
    /// player. It flips _options.PassiveHost directly rather than reading a toggle value.
    /// </summary>
    public void OnToggleJoinGame()
    {
      _options.PassiveHost = !_options.PassiveHost;

      Debug.LogFormat("Set passive host toggle to {0}", _options.PassiveHost);

      if (!_options.PassiveHost)
      {
        _localPlayerRow.gameObject.SetActive(true);
        _characterPickList.gameObject.SetActive(true);
        _playerRows[0].gameObject.SetActive(false);
        // A negative index means the join was not accepted. The block below then leaves the picker
        // enabled but does not count a player or set _currentPlayer.
        _hostPlayerIdx = _staging.LocalUser_Join(_options.PlayerName, AppManager.Instance.LocalCharacterPermissions);

        // Everything that follows is only relevant when you are joining the game
        if (_hostPlayerIdx >= 0)
        {
          _localPlayerCharacterToggles[0].GetComponent<Toggle>().interactable = true;
          _currentPlayerCount++;
          _localPlayerRow.PlayerName = MIMELIO.Gameplay.Util.SanitizeName(_options.PlayerName);
          _currentPlayer = _hostPlayerIdx;
        }
      }
      else
      {
        _localPlayerRow.gameObject.SetActive(false);
        _characterPickList.gameObject.SetActive(false);
        _playerRows[0].gameObject.SetActive(true);
        // With no local player, _currentPlayer is -1. The count goes down and the join is canceled
        // only if a join had been accepted before.
        _currentPlayer = -1;
        if (_hostPlayerIdx >= 0)
        {
          _staging.LocalUser_CancelJoin();
          _currentPlayerCount--;
          _hostPlayerIdx = -1;
        }
      }
    }

    /// <summary>
    /// Moves from setup to active hosting. It resets all lobby tracking, saves the inputs into
    /// _options, subscribes to staging events, starts hosting, and then either joins the host as a
    /// local player or runs passively. A second call while hosting does nothing.
    /// </summary>
    public void StartHosting()
    {
      if (_isHosting)
      {
        Debug.LogFormat("Already hosting.");
        return;
      }

      _isHosting = true;

      // Switch display mode
      _hostingSetupContent.gameObject.SetActive(false);
      _hostingActiveContent.gameObject.SetActive(true);

      _gameIdSection.SetActive(_gameState.GameType == GameType.Online);
      // The passive-host toggle must be both visible and on for auto-start. A hidden toggle never
      // turns it on.
      _startAutomaticallyWhenReady = _passiveHostToggle.gameObject.activeSelf && _passiveHostToggle.isOn;

      string username = _options.PlayerName;
      if (Social.Active != null)
      {
        username =  Social.Active.localUser.authenticated ?  Social.Active.localUser.userName : _options.PlayerName;
      }
      if (_gameState.GameType == GameType.Online)
      {
        // Online games always join the host with an empty name, whatever the platform or saved
        // name is.
        username = string.Empty;
      }

      for (int i = 0; i < _playerRows.Length; i ++)
      {
        _playerRows[i].gameObject.SetActive(i < _gameState.NumberOfPlayers);
        _playerRows[i].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI, "Staging-Network-Waiting-For-Player") + "</i>";
        _playerRows[i].ReadyToStart = false;
      }

      _localPlayerCharacterToggles[1].gameObject.SetActive(_gameState.NumberOfPlayers == 2);

      if (_gameState.NumberOfPlayers == 2)
      {
        _localPlayerCharacterToggles[1].GetComponent<Toggle>().interactable = true;

        for (int i = 0; i < 2; i ++)
        {
          _playerRows[i].CharacterRows[1].gameObject.SetActive(true);
        }
      }

      _localPlayerRow.ReadyToStart = false;

      for (int i = 0; i < _readyPlayers.Length; i++)
      {
        _readyPlayers[i] = false;
      }

      for (int i = 0; i < _joinedPlayers.Length; i++)
      {
        _joinedPlayers[i] = false;
      }

      // Suppression keeps change handlers that run while _options is filled from writing back into
      // it.
      _suppressChangeEvents++;

      // Snarf up all the UI settings
      _options.Password = _passwordInput.text;
      _options.HostedGameName = _gameNameInput.text.Trim();
      // Parse is reached only through the start button, which RefreshStartHostingButtonState keeps
      // disabled unless the last port edit parsed to a value from 1 to 65534.
      _options.HostedGamePort = Int32.Parse(_gamePortInput.text.Trim());
      _options.AllowSpectators = _spectatorToggle.isOn;
      _options.SpectatorPassword = _spectatorPasswordInput.text;
      _options.PassiveHost = _passiveHostToggle.isOn;

      _suppressChangeEvents--;
      AppManager.Instance.SaveOptions();

      // Staging area online multiplayer setup
      _staging.OnMessageReceivedFromPlayer += OnMessageReceived;
      // Handlers are added before StartHosting, so no message or game id raised during startup is
      // missed. StopHosting and OnOnwardButton remove them.
      _staging.OnAdvertisedGameId += OnAdvertisedGameId;
      _staging.StartHosting(_options);

      if (!_options.PassiveHost)
      {
        _localPlayerRow.gameObject.SetActive(true);
        _localPlayerRow.ReadyToStart = false;
        _characterPickList.gameObject.SetActive(true);
        _playerRows[0].gameObject.SetActive(false);
        // The active local player joins through the same staging call as a remote player. The
        // index it returns becomes both _hostPlayerIdx and _currentPlayer.
        _hostPlayerIdx = _staging.LocalUser_Join(username, AppManager.Instance.LocalCharacterPermissions);
        _localPlayerCharacterToggles[0].GetComponent<Toggle>().interactable = true;
        _localPlayerCharacterToggles[0].CharacterId = CharacterId.Undefined;
        _localPlayerCharacterToggles[1].gameObject.SetActive(_gameState.NumberOfPlayers == 2);
        _localPlayerCharacterToggles[1].GetComponent<Toggle>().interactable = (_gameState.NumberOfPlayers == 2);
        _localPlayerCharacterToggles[1].CharacterId = CharacterId.Undefined;
        // The count is set to 1, not incremented, because every join record was cleared above.
        _currentPlayerCount = 1;
        _localPlayerRow.PlayerName = MIMELIO.Gameplay.Util.SanitizeName(_options.PlayerName);
        _currentPlayer = _hostPlayerIdx;
      }
      else
      {
        // In passive mode both indexes are -1. Because of this, no payload index matches
        // _hostPlayerIdx, so every seat's ready and cancel messages are processed.
        _currentPlayer = -1;
        _hostPlayerIdx = -1;
        _localPlayerRow.gameObject.SetActive(false);
        _characterPickList.gameObject.SetActive(false);
        _playerRows[0].gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Ends hosting if it is active and unsubscribes from staging events. The setup panel is
    /// restored only when alsoBootPlayers is true; otherwise the active panel stays visible.
    /// </summary>
    public void StopHosting(bool alsoBootPlayers)
    {
      Debug.LogFormat("Stop hosting: {0}", alsoBootPlayers);

      if (_isHosting)
      {
        // Event handlers are removed only when hosting was active, which matches when StartHosting
        // added them.
        _staging.StopHosting(alsoBootPlayers);
        _staging.OnMessageReceivedFromPlayer -= OnMessageReceived;
        _staging.OnAdvertisedGameId -= OnAdvertisedGameId;
        _gameIdSection.SetActive(false);
      }

      _isHosting = false;

      if (alsoBootPlayers)
      {
        _hostingSetupContent.gameObject.SetActive(true);
        _hostingActiveContent.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Activates the dialog layer, then fades the cover from fully transparent to alpha 224/255 and
    /// scales the dialog from zero to full size over _dialogPopTime.
    /// </summary>
    private void ShowHarryDialog()
    {
      _dialogLayer.gameObject.SetActive(true);

      // A zero-length fade sets alpha to 0 at once, so every showing starts from transparent
      // whatever the cover's previous state.
      _dialogCover.CrossFadeAlpha(0, 0, true);
      _dialogCover.CrossFadeAlpha(224f / 255, _dialogPopTime, true);

      _harryDialog.localScale = Vector3.zero;
      LeanTween.scale(_harryDialog.gameObject, Vector3.one, _dialogPopTime);
    }

    // ------------------------------------------------------------------------
    // Determine if all the players are ready to begin play.
    // ------------------------------------------------------------------------
    private bool AreAllPlayersReady
    {
      get
      {
        // Checks only the seats in this game. It is true when NumberOfPlayers is 0, because the
        // loop never runs.
        bool allAreReady = true;
        for (int i = 0; i < _gameState.NumberOfPlayers; i++)
        {
          allAreReady &= _readyPlayers[i];
        }
        return allAreReady;
      }
    }

    // ------------------------------------------------------------------------
    // Update the display of all variants for the selected character on a per-player basis.
    // ------------------------------------------------------------------------
    private void SetupLocalCharacterVariantDisplay(int slot)
    {
      // Fetch the new variants.
      List<int> variants = _gameState.Players[_currentPlayer].Characters[slot].SelectedVariants;

      // Show variants in the little display.
      _localPlayerCharacterToggles[slot].SetVariants(variants);
    }

    // ------------------------------------------------------------------------
    // Call me when a character has been selected in a slot.
    // ------------------------------------------------------------------------
    private void SetupVariantChoices(CharacterId characterId)
    {
      // Setting isOn below fires onValueChanged. The raised counter makes OnVariantToggled return
      // early, so rebuilding the toggles neither changes the selection nor sends it.
      _suppressChangeEvents++;

      AppManager appManager = AppManager.Instance;

      // The section only exists when there are variants for this character.
      bool sectionIsNeeded = characterId != CharacterId.Undefined && StaticData.CharacterDecks[(int)characterId].Variants != null && StaticData.CharacterDecks[(int)characterId].Variants.Length > 0;

      _variantSection.gameObject.SetActive(sectionIsNeeded);

      // Only do the rest when needed.
      if (sectionIsNeeded)
      {
        // Grab the character info data and the player's rights.
        CharacterDeck characterInfo = StaticData.CharacterDecks[(int)characterId];

        // Pre-clear the toggle array
        ToggleWithLabel[] toggles = new ToggleWithLabel[Math.Max(characterInfo.Variants.Length, _variantToggles.Toggles == null ? 0 : _variantToggles.Toggles.Length)];

        if (_variantToggles.Toggles != null)
        {
          // Update all the toggles -- this includes the entire 'max variants' toggles that may exist
          for (int i = 0; i < _variantToggles.Toggles.Length; i++)
          {
            string stringKey = characterInfo.StringKey + "-Variant-" + i.ToString() + "-Title";
            toggles[i] = _variantToggles.Toggles[i];
            // Old listeners are removed before new ones are added, so reusing a toggle never
            // attaches OnVariantToggled twice.
            toggles[i].Toggle.onValueChanged.RemoveAllListeners();

            // Set up all the toggles
            if (i < characterInfo.Variants.Length)
            {
              // A variant can be seen but not picked when the user is not authorized for its
              // products.
              toggles[i].Toggle.interactable = appManager.IsAuthorized(characterInfo.Variants[i].Products);
              toggles[i].Label.Key = stringKey;
              toggles[i].Label.Localize(); // This is necessary because the LocalizeText doesn't start this character's script, so the label remains "Variant X" until refreshed.
              toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
              // Each toggle shows whether its variant index is already in the slot's
              // SelectedVariants. The index of the toggle in the array is the variant number.
              toggles[i].Toggle.isOn = _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants.Contains(i);
            }

            toggles[i].gameObject.SetActive(i < characterInfo.Variants.Length);
          }
        }

        // If we need toggles beyond the toggles that exist, add them
        for (int i = _variantToggles.Toggles == null ? 0 : _variantToggles.Toggles.Length; i < characterInfo.Variants.Length; i++)
        {
          string stringKey = characterInfo.StringKey + "-Variant-" + i.ToString() + "-Title";
          // New toggles are created under the section's content object and kept in the array, so
          // later characters reuse them.
          toggles[i] = Instantiate(_variantToggleTemplate, _variantToggles.Content.transform);
          toggles[i].gameObject.SetActive(true);
          toggles[i].Toggle.interactable = appManager.IsAuthorized(characterInfo.Variants[i].Products);
          toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
          toggles[i].Label.Key = stringKey;
          // We don't need an explicit call to localize as we are instantiating them to match the titles already there.
          toggles[i].Toggle.isOn = _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants.Contains(i);
        }

        // The section keeps the full array, including surplus toggles, for reuse on later
        // rebuilds.
        _variantToggles.Toggles = toggles;

      // Remove extra ones that we are not now using
      for (int i = characterInfo.Variants.Length; i < _variantToggles.Toggles.Length; ++i)
      {
        _variantToggles.Toggles[i].gameObject.SetActive(false);
      }
    }

      _suppressChangeEvents--;
    }

    /// <summary>
    /// Rebuilds the current slot's SelectedVariants from every visible toggle that is on, sends the
    /// list to peers and refreshes the portrait. Repeated events do not create duplicate indexes.
    /// </summary>
    public void OnVariantToggled(bool isOn)
    {
      if (_suppressChangeEvents > 0) return;

      CharacterVariantSection section = _variantToggles;
      Character character = _gameState.Players[_currentPlayer].Characters[_currentSlot];

      for (int i = 0; i < section.Toggles.Length; i++)
      {
        // Hidden toggles count as off, so surplus toggles left from a character with more variants
        // are removed from the selection.
        if (section.Toggles[i].gameObject.activeSelf && section.Toggles[i].Toggle.isOn)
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

      _staging.LocalUser_SetCharacterVariants(_gameState.Players[_currentPlayer].Characters[_currentSlot].Id, _currentSlot, _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants);

      // Update the cosmetic portion of the UI
      SetupLocalCharacterVariantDisplay(_currentSlot);
    }

    /// <summary>
    /// Enables the start-hosting button only for valid options. LAN game and player names need at
    /// least 3 characters, so "ab" fails. The port must lie between 1 and 65534: 0 from a failed
    /// parse fails, and 65535 fails the strict less-than check.
    /// </summary>
    private void RefreshStartHostingButtonState()
    {
      if (_suppressChangeEvents > 0) return;

      bool canStart = true;

      canStart &= _gameState.GameType == GameType.Online || _options.HostedGameName.Length > 2;
      canStart &= _gameState.GameType == GameType.Online || _options.PlayerName.Length > 2;
      canStart &= _options.HostedGamePort > 0;
      canStart &= _options.HostedGamePort < ushort.MaxValue;
      _startHostingButton.interactable = canStart;
    }

    /// <summary>
    /// Every input handler below copies its field into _options, and ignores events fired while the
    /// UI is being filled from code.
    /// </summary>
    public void OnPasswordChange()
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      _options.Password = _passwordInput.text;
      _suppressChangeEvents--;
    }

    public void OnGameNameChange()
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      _options.HostedGameName = _gameNameInput.text.Trim();
      _suppressChangeEvents--;

      RefreshStartHostingButtonState();
    }

    public void OnHostedPortChange()
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      int port;
      // If the text does not parse, TryParse sets port to 0, which then disables the start button.
      Int32.TryParse(_gamePortInput.text.Trim(), out port);
      _options.HostedGamePort = port;
      _suppressChangeEvents--;

      RefreshStartHostingButtonState();
    }

    public void OnPlayerNameChange()
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      _options.PlayerName = _playerNameInput.text.Trim();
      _suppressChangeEvents--;

      RefreshStartHostingButtonState();
    }

    public void OnSpectatorToggle(bool isOn)
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      // The spectator password can only be edited while spectators are allowed.
      _spectatorPasswordInput.interactable = isOn;
      _options.AllowSpectators = isOn;
      _suppressChangeEvents--;
    }

    public void OnSpectatorPasswordChange()
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;
      _options.SpectatorPassword = _spectatorPasswordInput.text;
      _suppressChangeEvents--;
    }

    /// <summary>
    /// Updates only the stored option and its description. StartHosting reads the toggle itself
    /// when deciding whether to auto-start.
    /// </summary>
    public void OnPassiveHostToggle(bool isOn)
    {
      if (_suppressChangeEvents > 0) return;

      _suppressChangeEvents++;

      Debug.LogFormat("Set passive host to {0} from toggle", isOn);

      _options.PassiveHost = isOn;
      _passiveHostDescription.Key = isOn ? "Staging-Passive-Host-Enabled-Desc" : "Staging-Passive-Host-Disabled-Desc";
      _suppressChangeEvents--;
    }

    // ------------------------------------------------------------------------
    // Network events
    // ------------------------------------------------------------------------

    private void OnMessageReceived(MIMELIO.Net.Payload.IPayload payload)
    {
      // Each payload is cast to the type its MessageId names. Spectator join and leave messages
      // are accepted and ignored, and any other id is only logged.
      switch (payload.MessageId)
      {
        case MIMELIO.Net.MessageId.PlayerSelectedCharacter:
          OnPlayerSelectedCharacter(payload as MIMELIO.Net.Payload.PlayerSelectedCharacter);
          break;
        case MIMELIO.Net.MessageId.PlayerSelectedCharacterVariants:
          OnPlayerSelectedCharacterVariants(payload as MIMELIO.Net.Payload.PlayerSelectedCharacterVariants);
          break;
        case MIMELIO.Net.MessageId.PlayerJoinedGame:
          OnPlayerJoinedGame(payload as MIMELIO.Net.Payload.PlayerJoinedGame);
          break;
        case MIMELIO.Net.MessageId.PlayerCanceledJoin:
          OnPlayerCanceledJoin(payload as MIMELIO.Net.Payload.PlayerCanceledJoin);
          break;
        case MIMELIO.Net.MessageId.ReadyToStart:
          OnReadyToStart(payload as MIMELIO.Net.Payload.ReadyToStart);
          break;
        case MIMELIO.Net.MessageId.CancelReadyToStart:
          OnCancelReadyToStart(payload as MIMELIO.Net.Payload.CancelReadyToStart);
          break;
        case MIMELIO.Net.MessageId.SpectatorJoinedGame:
          break;
        case MIMELIO.Net.MessageId.SpectatorLeftGame:
          break;
        default:
          Debug.LogFormat("Unhandled staging message {0}", payload.MessageId);
          break;
      }
    }

    /// <summary>
    /// Frees a remote seat. A cancel is ignored when it comes from the local player's own index,
    /// falls outside this game's seats, or names a seat that never joined, so repeated cancels
    /// cannot push the count below the real number of joined players.
    /// </summary>
    private void OnPlayerCanceledJoin(MIMELIO.Net.Payload.PlayerCanceledJoin payload)
    {
      int playerIdx = payload.PlayerIdx;

      // Verify it isn't us
      if (playerIdx != _hostPlayerIdx)
      {
        Debug.LogFormat("Player {0} canceled join", playerIdx);

        // Can only accept player index values that are needed in the current game
        if (playerIdx >= 0 && playerIdx < _gameState.NumberOfPlayers)
        {
          if (_joinedPlayers[playerIdx])
          {
            // The prior state was that we were full, this player leaving means there's room again
            if (_currentPlayerCount == _gameState.NumberOfPlayers)
            {
              Debug.Log("Game is no longer full - can accept more players.");
            }

            _playerRows[playerIdx].PlayerName = "<i>" + LocalizationManager.GetString(StringDomain.UI, "Staging-Network-Waiting-For-Player") + "</i>";
            _readyPlayers[playerIdx] = false;
            _playerRows[playerIdx].ReadyToStart = false;
            // A seat just became empty, so onward is disabled until the lobby is full and ready
            // again.
            _onwardButton.interactable = false;
            _joinedPlayers[playerIdx] = false;
            _currentPlayerCount--;
          }
        }
      }
      else
      {
        Debug.LogFormat("Ignoring cancel join from local player {0}.", playerIdx);
      }
    }

    /// <summary>
    /// Shows a remote pick in that player's row. It then refreshes the picker for the local slot,
    /// because the picker is built from the shared game state and the new pick can change what it
    /// shows.
    /// </summary>
    private void OnPlayerSelectedCharacter(MIMELIO.Net.Payload.PlayerSelectedCharacter payload)
    {
      int playerIndex = payload.PlayerIdx;
      if (!IsValidRemoteSlot(playerIndex, payload.Slot))
      {
        Debug.LogFormat("Ignoring character selection from player {0} slot {1}", playerIndex, payload.Slot);
        return;
      }
      _suppressChangeEvents++;
      _playerRows[playerIndex].CharacterRows[payload.Slot].CharacterId = payload.Character;
      _characterPickList.SetPlayerSlot(_currentPlayer, _currentSlot, _gameState);
      _suppressChangeEvents--;
    }

    private void OnPlayerSelectedCharacterVariants(MIMELIO.Net.Payload.PlayerSelectedCharacterVariants payload)
    {
      int playerIndex = payload.PlayerIdx;
      if (!IsValidRemoteSlot(playerIndex, payload.Slot))
      {
        Debug.LogFormat("Ignoring variant selection from player {0} slot {1}", playerIndex, payload.Slot);
        return;
      }
      _suppressChangeEvents++;
      _playerRows[playerIndex].CharacterRows[payload.Slot].SetVariants(payload.Variants);
      _suppressChangeEvents--;
    }

    /// <summary>
    /// Checks bounds against the rows that exist, not against NumberOfPlayers, so hidden rows can
    /// still record a selection.
    /// </summary>
    private bool IsValidRemoteSlot(int playerIndex, int slot)
    {
      return playerIndex >= 0 && playerIndex < _playerRows.Length &&
             _playerRows[playerIndex].CharacterRows != null &&
             slot >= 0 && slot < _playerRows[playerIndex].CharacterRows.Length;
    }

    /// <summary>
    /// Names the row for any index within _playerRows, but counts the player only for seats inside
    /// NumberOfPlayers. A repeated join from the same index is counted once.
    /// </summary>
    private void OnPlayerJoinedGame(MIMELIO.Net.Payload.PlayerJoinedGame payload)
    {
      Debug.LogFormat("Player {0} joined the game.", payload.PlayerIdx);

      int playerIdx = payload.PlayerIdx;
      string playerName = payload.Name;

      if (playerIdx >= 0 && playerIdx < _playerRows.Length)
      {
        if (playerName.Length > 0)
        {
          _playerRows[playerIdx].PlayerName = MIMELIO.Gameplay.Util.SanitizeName(playerName);
        }
        else
        {
          // A join with an empty name is shown as a numbered player using the 1-based seat, so
          // index 0 becomes 1.
          _playerRows[playerIdx].PlayerName = String.Format(LocalizationManager.GetString(StringDomain.UI, "Staging-Network-Player-Number"), playerIdx + 1);
        }
      }

      // Only let players in who will fit into the current game script
      if (playerIdx >= 0 && playerIdx < _gameState.NumberOfPlayers)
      {
        if (_joinedPlayers[playerIdx] == false)
        {
          Debug.LogFormat("Adding player {0} to the game", playerIdx);
          _currentPlayerCount++;
          _joinedPlayers[playerIdx] = true;
        }
      }
      else
      {
        Debug.LogFormat("Ignoring join request from player {0}", playerIdx);
      }
    }

    private void OnReadyToStart(MIMELIO.Net.Payload.ReadyToStart payload)
    {
      // Ready messages from outside this game's seats or from the local player's own index are
      // ignored. The local player's readiness comes from OnToggleReady instead.
      if (payload.PlayerIdx >= 0 && 
          payload.PlayerIdx < _gameState.NumberOfPlayers &&
          payload.PlayerIdx != _hostPlayerIdx)
      {
        _readyPlayers[payload.PlayerIdx] = true;
        _playerRows[payload.PlayerIdx].ReadyToStart = true;

        if (AreAllPlayersReady && _gameState.HarryOrRandomSelected)
        {
          if (_startAutomaticallyWhenReady)
          {
            OnOnwardButton();
          }
          else
          {
            _onwardButton.interactable = true;
          }
        }
      }
    }

    private void OnCancelReadyToStart(MIMELIO.Net.Payload.CancelReadyToStart payload)
    {
      // A valid cancel clears that seat's ready mark and always disables onward.
      if (payload.PlayerIdx >= 0 &&
          payload.PlayerIdx < _gameState.NumberOfPlayers &&
          payload.PlayerIdx != _hostPlayerIdx)
      {
        _readyPlayers[payload.PlayerIdx] = false;
        _playerRows[payload.PlayerIdx].ReadyToStart = false;
        _onwardButton.interactable = false;
      }
    }

    /// <summary>
    /// Shows the id that the staging layer announces for the hosted game, replacing the localized
    /// waiting text set in InitUI.
    /// </summary>
    private void OnAdvertisedGameId(string gameId)
    {
      _advertisedGameId.text = gameId;
    }
  }
}
