/*
 * Drives a game-setup screen. It loads the saved setup and network options into sliders,
 * dropdowns, toggles and input fields, and each UI callback writes its control's value back into
 * those option objects. A counter suppresses those callbacks while the code itself sets control
 * values, and the start button's interactable state is recomputed once the counter returns to
 * zero. Unity calls Awake, then OnEnable (which runs Initialize once), then Start, which requests
 * book-back art; its callback records which books are unlocked and opens the onward path. Pressing
 * onward saves options, picks a random book if none is chosen, creates the session and fades to a
 * screen chosen by game type.
 */
using System;
using System.Collections.Generic;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.SetupGameScreen
{
    public class ScreenManager : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _gameTypeInfoDisplay;
        [SerializeField] private Toggle _steamGameTypeTab;
        /// <summary>
        /// Indexed by (int)GameType. Initialize fills the matching name and info tables for game
        /// types 0 to 4.
        /// </summary>
        [SerializeField] private Toggle[] _gameTypeTab = new Toggle[5];

        [SerializeField] private TextMeshProUGUI _difficultyDisplay;
        [SerializeField] private Slider _difficultySlider;
        [SerializeField] private TextMeshProUGUI _difficultyInfoDisplay;
        [SerializeField, Header("Solitaire Difficulty Settingss")] private GameObject[] _solitaireDifficultyElements;
        [SerializeField] private Toggle _solitaireExtraCard;

        [SerializeField, Header("Solitaire Options")] private RectTransform _harrySolitaireSection;

        [SerializeField] private Image _harryPortrait;
        [SerializeField] private CharacterVariantSection _harryVariantToggles;
        [SerializeField] private TMP_Dropdown _characterDropdown0;
        [SerializeField] private TMP_Dropdown _characterDropdown1;
        [SerializeField] private CharacterVariantSection[] _characterVariantToggleSections;

        [SerializeField, Header("Multiplayer Elements")] private TextMeshProUGUI _playerCountDisplay;
        [SerializeField] private Slider _playerCountSlider;
        [SerializeField] private TMP_Dropdown _tableTalkDropdown;
        [SerializeField] private ToggleWithLabel _characterVariantToggleTemplate;
        [SerializeField] private GameObject[] _numberOfPlayersElements;
        [SerializeField] private GameObject[] _tableTalkElements;

        [SerializeField, Header("Network Game Elements")] private GameObject[] _characterElements;
        [SerializeField] private GameObject[] _passwordElements;
        [SerializeField] private GameObject _privateGameToggleSection;
        [SerializeField] private Toggle _privateGameToggle;
        [SerializeField] private GameObject _hostedGameInfoSection;
        [SerializeField] private TMP_InputField _gameNameInput;
        [SerializeField] private TMP_InputField _playerNameInput;
        [SerializeField] private TMP_InputField _gamePortInput;
        [SerializeField] private TMP_InputField _passwordInput;

        [SerializeField, Header("General UI Elements")] private Button _startButton;
        [SerializeField] private BookDeckOptionDisplay _deckDisplay;
        [SerializeField] private BookDeckPicker _bookDeckPicker;

        /// <summary>
        /// Set in Initialize from the app's setup options. Every handler below writes into it.
        /// </summary>
        private SetupOptions _options;
        private BookBackAssets _bookBackAssets;
        /// <summary>
        /// Localized labels indexed by (int)Difficulty. The slider value is cast straight to that
        /// index, so the slider range has to stay within 0 to 2.
        /// </summary>
        private readonly string[] _difficultyNames = new string[3];
        private readonly string[] _difficultyInfo = new string[3];
        private readonly string[] _gameTypeNames = new string[5];
        private readonly string[] _gameTypeInfo = new string[5];
        private string _randomCharacterString;
        private CharacterDeck[] _characterDecks;
        private BookDeck[] _bookDecks;
        /// <summary>
        /// Indexed by CharacterId and filled by SetupCharacterDecks. An entry is true for an
        /// enabled deck the user is not authorized for. Index 0 and skipped decks stay false.
        /// </summary>
        private bool[] _characterDeckLocked;
        /// <summary>
        /// Indexed by BookId. It stays null until the book-back callback in InitializeBookBacks
        /// runs.
        /// </summary>
        private bool[] _bookDeckUnlocked;
        /// <summary>
        /// Counts nested sections in which code is setting control values, and every UI handler
        /// returns early while it is above zero. A counter rather than a flag lets Initialize wrap
        /// UpdateVisibility and SetupCharacterDecks, which raise and lower it themselves. Their
        /// inner decrement therefore does not re-enable events while the outer section is still
        /// running.
        /// </summary>
        private int _suppressChangeEvents = 0;
        /// <summary>
        /// Set once unlock data and the deck display exist. OnOnwardButton ignores presses until
        /// then.
        /// </summary>
        private bool _bookArtInitialized = false;
        private BookDeckOptionDisplay _displayedBookDeck = null;
        /// <summary>
        /// Guards Initialize, which both OnEnable and Start can reach. It must run only once
        /// because it replaces the table-talk option texts with their localized strings.
        /// </summary>
        private bool _isInitialized = false;

        private void OnDisable()
        {
            AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
        }

        /// <summary>
        /// Handles the device back button. It closes the book picker if it is open, and otherwise
        /// leaves the screen as the on-screen back button does.
        /// </summary>
        private void BackButtonHandler()
        {
            if (_bookDeckPicker.gameObject.activeSelf)
            {
                _bookDeckPicker.Hide();
            }
            else
            {
                OnBackButton();
            }
        }

        /// <summary>
        /// Persists options before fading back to the start menu, so changes made on this screen
        /// survive leaving it.
        /// </summary>
        public void OnBackButton()
        {
            SaveOptions();
            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
        }

        public void OnOnwardButton()
        {
            // Presses that arrive before the book-back callback has finished are ignored.
            if (!_bookArtInitialized) { return; }
            SaveOptions();
            // Resolves a random book choice and creates the session before any screen change.
            InitializeGameState();

            switch (_options.GameType)
            {
                case GameType.Solitaire:
                    // Solitaire goes straight to play once the session is set up as host.
                    Session.Instance.InitializeSolitaireHost();
                    ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
                    break;

                case GameType.Hotseat:
                    ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StagingHotseat);
                    break;

                // Lan and Direct share one staging screen and copy the network inputs first.
                case GameType.Lan:
                case GameType.Direct:
                    SaveNetworkOptions();
                    ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StagingOnlineDirect);
                    break;

                case GameType.Online:
                    NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
                    // Online games are flagged private before the network fields are copied from
                    // the inputs.
                    networkOptions.PrivateGame = true;
                    SaveNetworkOptions();
                    ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StagingOnlineDirect);
                    break;
            }
        }

        /// <summary>
        /// Stores the type and keeps the player count consistent with it. Solitaire forces one
        /// player, and leaving Solitaire with a count of 1 raises it to 2 and moves the slider and
        /// label to match. Both callers hold the suppression counter, so moving the slider here
        /// does not re-enter OnNumberOfPlayersChange.
        /// </summary>
        private void SetGameType(GameType newType)
        {
            _gameTypeInfoDisplay.text = _gameTypeInfo[(int)newType];

            _options.GameType = newType;
            if (_options.GameType == GameType.Solitaire)
            {
                // Only the option changes here. UpdateVisibility hides the player-count controls
                // for Solitaire.
                _options.NumberOfPlayers = 1;
            }
            else if (_options.NumberOfPlayers == 1)
            {
                _options.NumberOfPlayers = 2;
                _playerCountDisplay.text = "2";
                _playerCountSlider.value = 2;
            }
        }

        /// <summary>
        /// newType is the tab index cast to GameType. The start-button refresh comes after the
        /// decrement because RefreshStartButtonState does nothing while suppression is active.
        /// </summary>
        public void OnGameTypeChange(int newType)
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            SetGameType((GameType)newType);
            UpdateVisibility();
            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnSetupForSteam()
        {

        }

        public void OnDifficultyChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            // The slider value is truncated to an int and used both as the Difficulty value and as
            // the index into the label tables.
            _options.Difficulty = (Difficulty)(int)_difficultySlider.value;
            _difficultyDisplay.text = _difficultyNames[(int)_options.Difficulty];
            _difficultyInfoDisplay.text = _difficultyInfo[(int)_options.Difficulty];
            _suppressChangeEvents -= 1;
        }

        public void OnSolitaireExtraCardChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            _options.SolitaireExtraCard = _solitaireExtraCard.isOn;
            _suppressChangeEvents -= 1;
        }

        public void OnNumberOfPlayersChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            // Rounded rather than truncated, so a slider value of 2.6 gives 3 players.
            _options.NumberOfPlayers = Mathf.RoundToInt(_playerCountSlider.value);
            _playerCountDisplay.text = _options.NumberOfPlayers.ToString();
            UpdateVisibility();
            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnTableTalkChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            // The dropdown index is taken directly as the TableTalkMode value, so the option order
            // has to follow the enum order.
            _options.TableTalkMode = (TableTalkMode)_tableTalkDropdown.value;
            _suppressChangeEvents -= 1;
        }

        /// <summary>
        /// Rebuilds a variant toggle section for characterId. It reuses the section's existing
        /// toggles and instantiates more from the template when the deck has more variants. A
        /// toggle is on only when its variant is authorized and its index is in selectedVariants.
        /// Example: 3 existing toggles and a 5-variant deck give a 5-slot array, with 3 toggles
        /// reused and 2 created. Callers hold the suppression counter, because setting isOn fires
        /// toggleFunc.
        /// </summary>
        private void SetupVariantSection(CharacterVariantSection section, CharacterId characterId, List<int> selectedVariants, UnityAction<bool> toggleFunc)
        {
            AppManager appManager = AppManager.Instance;

            // An undefined character, or a deck with no variants, hides the whole section and
            // returns here.
            bool hasVariants = (characterId != CharacterId.Undefined) && (StaticData.CharacterDecks[(int)characterId].Variants != null) && (StaticData.CharacterDecks[(int)characterId].Variants.Length > 0);
            section.gameObject.SetActive(hasVariants);
            if (!hasVariants) { return; }

            CharacterDeck deck = StaticData.CharacterDecks[(int)characterId];

            int variantCount = deck.Variants.Length;

            // Sized to the larger of the two counts. A section with 3 toggles and a 2-variant deck
            // keeps all 3 toggles, with the third hidden for later reuse rather than destroyed.
            ToggleWithLabel[] newToggles = new ToggleWithLabel[Math.Max(variantCount, section.Toggles?.Length ?? 0)];
            if ((section.Toggles != null))
            {
                // Setup toggles
                for (int i = 0; i < section.Toggles.Length; i++)
                {
                    var stringKey = deck.StringKey + "-Variant-" + i.ToString() + "-Title";

                    newToggles[i] = section.Toggles[i];
                    // Clearing listeners first stops a reused toggle from calling the previous
                    // character's handler, or the same handler twice.
                    newToggles[i].Toggle.onValueChanged.RemoveAllListeners();

                    newToggles[i].gameObject.SetActive(i < deck.Variants.Length);
                    if (deck.Variants.Length > i)
                    {
                        bool authorized = appManager.IsAuthorized(deck.Variants[i].Products);
                        newToggles[i].Toggle.interactable = authorized;
                        newToggles[i].Label.Key = stringKey;
                        newToggles[i].Label.Localize();

                        newToggles[i].Toggle.onValueChanged.AddListener(toggleFunc);

                        // Set after the listener is attached. The handler does fire, but it
                        // returns at once because the counter is raised.
                        newToggles[i].Toggle.isOn = (authorized && selectedVariants.Contains(i));
                    }
                }

                // Setup any new toggles
                for (int i = section.Toggles.Length; i < deck.Variants.Length; i++)
                {
                    var stringKey = deck.StringKey + "-Variant-" + i.ToString() + "-Title";

                    bool authorized = appManager.IsAuthorized(deck.Variants[i].Products);
                    // Parented under the section's content object, so the new toggle joins that
                    // layout.
                    newToggles[i] = GameObject.Instantiate<ToggleWithLabel>(_characterVariantToggleTemplate, section.Content.transform);
                    newToggles[i].gameObject.SetActive(true);
                    newToggles[i].Toggle.isOn = (authorized && selectedVariants.Contains(i));
                    newToggles[i].Toggle.interactable = authorized;
                    newToggles[i].Toggle.onValueChanged.AddListener(toggleFunc);
                    newToggles[i].Label.Key = stringKey;
                }
            }
            section.Toggles = newToggles;

            // Hides every toggle at an index past the deck's variant count.
            for (int i = deck.Variants.Length; i < section.Toggles.Length; i++)
            {
                section.Toggles[i].gameObject.SetActive(false);
            }
        }

        private void SetupHarryVariantSection()
        {
            SetupVariantSection(_harryVariantToggles, CharacterId.HarryDresden, _options.HarryVariants, OnHarryVariantToggled);
        }

        /// <summary>
        /// Stores the new character in the slot and clears that slot's variant list. The rebuilt
        /// section therefore starts with every variant toggle off.
        /// </summary>
        private void SetCharacterSelection(int characterIdx, CharacterId characterId, UnityAction<bool> toggleFunc)
        {
            _options.Characters[characterIdx] = characterId;
            _options.Variants[characterIdx].Variants.Clear();
            SetupVariantSection(_characterVariantToggleSections[characterIdx], characterId, _options.Variants[characterIdx].Variants, toggleFunc);
            RefreshStartButtonState();
        }

        /// <summary>
        /// Rebuilds the slot's variant list from the toggles. An index is added when its toggle is
        /// visible and on, and removed otherwise, so toggles hidden for the current deck leave no
        /// entries behind. Each index appears at most once.
        /// </summary>
        private void UpdateToggles(int characterIdx)
        {
            var section = _characterVariantToggleSections[characterIdx];
            for (int i = 0; i < section.Toggles.Length; i++)
            {
                if (section.Toggles[i].gameObject.activeSelf && section.Toggles[i].Toggle.isOn)
                {
                    if (!_options.Variants[characterIdx].Variants.Contains(i))
                    {
                        _options.Variants[characterIdx].Variants.Add(i);
                    }
                }
                else
                {
                    if (_options.Variants[characterIdx].Variants.Contains(i))
                    {
                        _options.Variants[characterIdx].Variants.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs HarryVariants with the toggle states by index. It adds each index whose toggle is
        /// on and removes each whose toggle is off, never adding an index twice.
        /// </summary>
        public void OnHarryVariantToggled(bool isOn)
        {
            if (_suppressChangeEvents > 0) { return; }
            var section = _harryVariantToggles;
            for (int i = 0; i < section.Toggles.Length; i++)
            {
                if (section.Toggles[i].Toggle.isOn)
                {
                    if (_options.HarryVariants.Contains(i)) { continue; }
                    _options.HarryVariants.Add(i);
                }
                else
                {
                    if (!_options.HarryVariants.Contains(i)) { continue; }
                    _options.HarryVariants.Remove(i);
                }
            }
        }

        public void OnCharacter0Change()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;

            // Dropdown index 0 is the random entry and becomes -1. Any other index is cast
            // directly to a CharacterId, mirroring SetupCharacterDecks, which sets the dropdown
            // value from the id.
            SetCharacterSelection(0, (CharacterId)(_characterDropdown0.value == 0 ? -1 : _characterDropdown0.value), OnCharacter0VariantToggled);

            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnCharacter0VariantToggled(bool isOn)
        {
            if (_suppressChangeEvents > 0) { return; }
            UpdateToggles(0);
        }

        public void OnCharacter1Change()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;

            SetCharacterSelection(1, (CharacterId)(_characterDropdown1.value == 0 ? -1 : _characterDropdown1.value), OnCharacter1VariantToggled);

            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnCharacter1VariantToggled(bool isOn)
        {
            if (_suppressChangeEvents > 0) { return; }
            UpdateToggles(1);
        }

        public void OnPasswordChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            // The password goes to both the setup options and the network options.
            _options.Password = _passwordInput.text;
            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            networkOptions.Password = _passwordInput.text;
            _suppressChangeEvents -= 1;
        }

        public void OnGameNameChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            networkOptions.HostedGameName = _gameNameInput.text.Trim();
            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnHostedPortChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            // Text that does not parse as an int, such as an empty field or "80a", leaves the
            // previous port in place.
            if (int.TryParse(_gamePortInput.text.Trim(), out int port))
            {
                networkOptions.HostedGamePort = port;
            }
            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnPlayerNameChange()
        {
            if (_suppressChangeEvents > 0) { return; }
            _suppressChangeEvents += 1;
            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            networkOptions.PlayerName = _playerNameInput.text.Trim();
            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        public void OnBookLockClick()
        {
            Debug.Log("Book lock not implemented yet.");
        }

        /// <summary>
        /// Decides whether characterId may be chosen in slot listIndex (0 or 1). A character
        /// already held by the other slot is refused: asking slot 0 about the character stored in
        /// Characters[1] returns false.
        /// </summary>
        public bool IsCharacterEnabled(int listIndex, CharacterId characterId)
        {
            // Harry is accepted before the lock and slot checks below are reached.
            if (characterId == CharacterId.HarryDresden) { return true; }

            if ((_options.GameType == GameType.Solitaire) && (characterId == CharacterId.HarryDresden))
            {
                return false;
            }
            else if (_characterDeckLocked[(int)characterId])
            {
                // A deck the user is not authorized for cannot be picked.
                return false;
            }

            // Excluded by player in opposite slot
            return ((listIndex != 0) || (_options.Characters[1] != characterId)) && ((listIndex != 1) || (_options.Characters[0] != characterId));
        }

        public void ShowBookPicker()
        {
            // Seeds the picker with the current book so it opens on the saved choice.
            _bookDeckPicker.CurrentSelection = _options.BookId;
            _bookDeckPicker.Show();
        }

        public void HideBookPicker()
        {
            // Copies the picker's choice back, then redraws the deck display, which also refreshes
            // the start button.
            _options.BookId = _bookDeckPicker.CurrentSelection;
            _bookDeckPicker.Hide();
            UpdateBookDisplay();
        }

        private void Awake()
        {
            // Caches the static deck tables before OnEnable runs Initialize, which reads
            // _characterDecks in SetupCharacterDecks.
            _characterDecks = StaticData.CharacterDecks;
            _bookDecks = StaticData.BookDecks;
        }

        private void Start()
        {
            // The counter is raised around the request. If the callback runs before LoadBookBacks
            // returns, its closing start-button refresh is skipped because the counter is still
            // above zero.
            _suppressChangeEvents += 1;
            AssetBundleWrangler.Instance.LoadBookBacks(InitializeBookBacks);
            _suppressChangeEvents -= 1;

            // Runs initialization here when AppManager had no instance yet during OnEnable.
            if (!_isInitialized && AppManager.Instance != null)
            {
                Initialize();
            }
        }

        private void UpdateTitle()
        {
            // Combines the localized "Setup-Title" string with the current game type's localized
            // name.
            _title.text = LocalizationManager.GetString(StringDomain.UI, "Setup-Title") + ": " + _gameTypeNames[(int)_options.GameType];
        }

        private void OnEnable()
        {
            // Initializes on the first enable when the app manager exists. The back handler is
            // registered on every enable and removed again in OnDisable.
            if (!_isInitialized && AppManager.Instance != null)
            {
                Initialize();
            }

            AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        /// <summary>
        /// Runs once, with change events suppressed throughout. It loads the localized tables,
        /// copies the stored options into the controls, and sanitizes the saved variants before the
        /// character dropdowns and variant sections are built. That order keeps stale or
        /// unauthorized variant indices away from the toggles.
        /// </summary>
        private void Initialize()
        {
            _suppressChangeEvents += 1;
            _isInitialized = true;

            for (int i = 0; i < _difficultyNames.Length; i++)
            {
                _difficultyNames[i] = LocalizationManager.GetString(StringDomain.UI, "Setup-Difficulty-Option-" + i.ToString());
                _difficultyInfo[i] = LocalizationManager.GetString(StringDomain.UI, "Setup-Difficulty-Option-Info-" + i.ToString());
            }

            for (int i = 0; i < 5; i++)
            {
                // Localization keys are built from the enum member names of GameType values 0 to
                // 4.
                var stringKey = ((GameType)i).ToString();
                _gameTypeNames[i] = LocalizationManager.GetString(StringDomain.UI, "Setup-Game-Type-" + stringKey);
                _gameTypeInfo[i] = LocalizationManager.GetString(StringDomain.UI, "Setup-Game-Type-" + stringKey + "-Info");
            }

            for (int i = 0; i < _tableTalkDropdown.options.Count; i++)
            {
                // Each option's design-time text is used as the lookup key and then replaced by
                // the localized string, which is why this code must not run twice.
                _tableTalkDropdown.options[i].text = LocalizationManager.GetString(StringDomain.UI, _tableTalkDropdown.options[i].text);
            }
            _randomCharacterString = LocalizationManager.GetString(StringDomain.UI, "Setup-Character-Random");
            _tableTalkDropdown.captionText.text = LocalizationManager.GetString(StringDomain.UI, _tableTalkDropdown.captionText.text);

            _options = AppManager.Instance.Options.SetupOptions;

            _gameTypeInfoDisplay.text = _gameTypeInfo[(int)_options.GameType];

            // The other tabs are switched off before the saved type's tab is switched on.
            for (int i = 0; i < _gameTypeTab.Length; i++)
            {
                if (i != (int)_options.GameType)
                {
                    _gameTypeTab[i].isOn = false;
                }
            }
            _gameTypeTab[(int)_options.GameType].isOn = true;

            _steamGameTypeTab.gameObject.SetActive(false);

            // Also adjusts the player count for the game type before the slider is filled below.
            SetGameType(_options.GameType);
            _difficultySlider.value = (int)_options.Difficulty;
            _difficultyDisplay.text = _difficultyNames[(int)_options.Difficulty];
            _difficultyInfoDisplay.text = _difficultyInfo[(int)_options.Difficulty];
            _playerCountDisplay.text = _options.NumberOfPlayers.ToString();
            _playerCountSlider.value = _options.NumberOfPlayers;
            _tableTalkDropdown.value = (int)_options.TableTalkMode;
            _passwordInput.text = _options.Password;
            _solitaireExtraCard.isOn = _options.SolitaireExtraCard;

            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            _gameNameInput.text = networkOptions.HostedGameName;
            _gamePortInput.text = networkOptions.HostedGamePort.ToString();

            // An authenticated Social user's name takes precedence. Otherwise the stored player
            // name is shown.
            if (Social.Active != null)
            {
                if (Social.Active.localUser.authenticated)
                {
                    _playerNameInput.text = Social.Active.localUser.userName;
                }
                else
                {
                    _playerNameInput.text = networkOptions.PlayerName;
                }
            }
            else
            {
                _playerNameInput.text = networkOptions.PlayerName;
            }

            SanitizeVariants();
            SetupCharacterDecks();
            UpdateVisibility();
            SetupHarryVariantSection();

            _harrySolitaireSection.gameObject.SetActive(_options.GameType == GameType.Solitaire);

            UpdateTitle();

            _suppressChangeEvents -= 1;
        }

        /// <summary>
        /// Enables start when the book is random (Undefined) or unlocked. For Solitaire, each
        /// selected character must also be random or unlocked. Lan, Direct, Online and Hotseat add
        /// no conditions. The method does nothing while suppressed, so callers refresh after
        /// lowering the counter.
        /// </summary>
        private void RefreshStartButtonState()
        {
            if (_suppressChangeEvents > 0) { return; }

            bool gameTypeOK = (_options.BookId == BookId.Undefined) || _bookDeckUnlocked[(int)_options.BookId];
            switch (_options.GameType)
            {
                case GameType.Lan:
                case GameType.Direct:
                    break;
                case GameType.Solitaire:
                    // Disallow starting if a selected character deck is locked
                    gameTypeOK &= (_options.Characters[0] == CharacterId.Undefined) || !_characterDeckLocked[(int)_options.Characters[0]];
                    gameTypeOK &= (_options.Characters[1] == CharacterId.Undefined) || !_characterDeckLocked[(int)_options.Characters[1]];
                    break;
                case GameType.Online:
                    break;
            }
            _startButton.interactable = gameTypeOK;
        }

        /// <summary>
        /// Always shows the deck display, with the random face for an Undefined book. A stored
        /// BookId outside the table, or one pointing at a null deck, is reset to Undefined, so a
        /// stale saved book falls back to random. The assigned case reads _bookBackAssets and
        /// _bookDeckUnlocked, which InitializeBookBacks sets.
        /// </summary>
        private void UpdateBookDisplay()
        {
            _deckDisplay.Show();
            _displayedBookDeck = _deckDisplay;

            if (_options.BookId == BookId.Undefined)
            {
                _displayedBookDeck.AssignRandom();
                _displayedBookDeck.Show();
            }
            else
            {
                if (((int)_options.BookId >= _bookDecks.Length) || _bookDecks[(int)_options.BookId] == null)
                {
                    _options.BookId = BookId.Undefined;
                    _displayedBookDeck.AssignRandom();
                    _displayedBookDeck.Show();
                }
                else
                {
                    _displayedBookDeck.Assign(_bookDecks[(int)_options.BookId], _bookBackAssets.CardBacks[(int)_options.BookId], _bookDeckUnlocked[(int)_options.BookId]);
                    _displayedBookDeck.Show();
                }
            }

            RefreshStartButtonState();
        }

        /// <summary>
        /// Callback for the book-back load. It stores the art, works out which books are unlocked
        /// (null entries count as locked), draws the deck display, and only then opens the onward
        /// path. The start-button refresh follows the decrement because it is skipped while
        /// suppressed.
        /// </summary>
        private void InitializeBookBacks(BookBackAssets assetList)
        {
            _suppressChangeEvents += 1;
            AppManager appManager = AppManager.Instance;

            _bookBackAssets = assetList;

            _bookDeckUnlocked = new bool[_bookDecks.Length];
            for (int i = 0; i < _bookDecks.Length; i++)
            {
                if (_bookDecks[i] == null)
                {
                    _bookDeckUnlocked[i] = false;
                }
                else
                {
                    _bookDeckUnlocked[i] = appManager.IsAuthorized(_bookDecks[i].Products);
                }
            }

            UpdateBookDisplay();
            _bookArtInitialized = true;

            _suppressChangeEvents -= 1;
            RefreshStartButtonState();
        }

        /// <summary>
        /// Rebuilds both character dropdowns from one shared option list. Entry 0 is the random
        /// choice, followed by one entry per non-null, enabled deck from index 1 up. An
        /// unauthorized deck is shown with the lock portrait and marked locked. Deck 0 is not
        /// listed; its portrait goes on the Harry image instead.
        /// </summary>
        private void SetupCharacterDecks()
        {
            _suppressChangeEvents += 1;
            AppManager appManager = AppManager.Instance;

            Sprite randomPortrait = appManager.RandomCharacterPortrait;
            _characterDropdown0.ClearOptions();
            _characterDropdown1.ClearOptions();
            var options = new List<TMP_Dropdown.OptionData>() { new TMP_Dropdown.OptionData(_randomCharacterString, randomPortrait) };

            if (_options.Characters[0] == CharacterId.Undefined) { _characterDropdown0.value = 0; }
            if (_options.Characters[1] == CharacterId.Undefined) { _characterDropdown1.value = 0; }

            _characterDeckLocked = new bool[_characterDecks.Length];
            // Starts at 1 so deck 0 gets no dropdown entry.
            for (int i = 1; i < _characterDecks.Length; i++)
            {
                if (_characterDecks[i] == null || !_characterDecks[i].Enabled) { continue; }

                Sprite portrait;
                if (appManager.IsAuthorized(_characterDecks[i].Products))
                {
                    portrait = _characterDecks[i].Portrait;
                }
                else
                {
                    portrait = appManager.LockCharacterPortrait;
                    _characterDeckLocked[i] = true;
                }

                options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetString(StringDomain.CharDeck, _characterDecks[i].StringKey + "-Name"), portrait));
            }
            _characterDropdown0.AddOptions(options);
            _characterDropdown1.AddOptions(options);

            // The dropdown value is the CharacterId itself. Index i therefore lines up with deck i
            // as long as no deck between 1 and i was skipped above.
            _characterDropdown0.value = (int)(_options.Characters[0]);
            _characterDropdown1.value = (int)(_options.Characters[1]);
            _harryPortrait.sprite = _characterDecks[0].Portrait;

            _suppressChangeEvents -= 1;
        }

        /// <summary>
        /// Picks a book if the player left the choice random, then creates and initializes the
        /// session. For Side Jobs it also limits the session's cards and showdowns to those the
        /// user is authorized for.
        /// </summary>
        private void InitializeGameState()
        {
            if (_options.BookId == BookId.Undefined)
            {
                var decks = StaticData.BookDecks;
                BookDeck deck = null;
                // Draws uniformly until the pick is non-null, enabled and authorized. Random.Range
                // with int bounds excludes the upper bound, so every valid index can be drawn. At
                // least one such deck has to exist for the loop to end.
                do
                {
                    _options.BookId = (BookId)(UnityEngine.Random.Range(0, decks.Length));
                    deck = decks[(int)_options.BookId];
                } while (deck == null || !deck.Enabled || !AppManager.Instance.IsAuthorized(deck.Products));
            }

            Session session = AppManager.Instance.CreateSession();
            session.InitializeGameState();

            // If it's SideJobs, collect the available cards and showdowns
            if (_options.BookId == BookId.SideJobs)
            {
                AppManager appManager = AppManager.Instance;
                BookDeck sideJobDeck = StaticData.BookDecks[(int)BookId.SideJobs];
                List<int> availableTargetCards = new List<int>(sideJobDeck.Cards.Length);
                for (int i = 0; i < sideJobDeck.Cards.Length; ++i)
                {
                    TargetCard card = sideJobDeck.Cards[i];
                    if (appManager.IsAuthorized(card.Products))
                    {
                        // Cards are recorded by their Id field, whereas showdowns below are
                        // recorded by array index.
                        availableTargetCards.Add(card.Id);
                    }
                }
                session.GameState.SideJobsOptions.Cards = availableTargetCards.ToArray();

                List<int> availableShowdowns = new List<int>(sideJobDeck.Showdowns.Length);
                for (int i = 0; i < sideJobDeck.Showdowns.Length; ++i)
                {
                    Showdown showdown = sideJobDeck.Showdowns[i];
                    if (appManager.IsAuthorized(showdown.Products))
                    {
                        availableShowdowns.Add(i);
                    }
                }
                session.GameState.SideJobsOptions.Showdowns = availableShowdowns.ToArray();
            }
        }

        private void SaveOptions()
        {
            // Persists the whole app options object through AppManager.
            AppManager.Instance.SaveOptions();
        }

        /// <summary>
        /// Copies the network fields from the inputs into the network options. The password is
        /// taken only when its input is active and enabled, so a hidden field keeps the stored
        /// value. A port that fails to parse leaves the previous value in place.
        /// </summary>
        private void SaveNetworkOptions()
        {
            NetworkGameOptions networkOptions = AppManager.Instance.Options.NetworkGameOptions;
            if (_passwordInput.isActiveAndEnabled)
            {
                _options.Password = _passwordInput.text;
                networkOptions.Password = _passwordInput.text;
            }

            networkOptions.HostedGameName = _gameNameInput.text.Trim();
            if (int.TryParse(_gamePortInput.text.Trim(), out int port))
            {
                networkOptions.HostedGamePort = port;
            }
            networkOptions.PlayerName = _playerNameInput.text.Trim();
        }

        /// <summary>
        /// Keeps only variant indices that are in range for the deck and authorized. A list is
        /// rewritten only when something was dropped, and the kept entries keep their order.
        /// Example: HarryVariants [0, 5] for a deck with 2 variants drops 5 and becomes [0].
        /// Options are saved at the end in every case.
        /// </summary>
        private void SanitizeVariants()
        {
            var tempVariants = new List<int>(4);

            bool saveAfterSanitize = false;

            // Sanitize Harry Variants
            if (_options.HarryVariants.Count > 0)
            {
                var harryDeck = StaticData.CharacterDecks[(int)CharacterId.HarryDresden];
                tempVariants.Clear();
                for (int variantIndex = 0; variantIndex < _options.HarryVariants.Count; ++variantIndex)
                {
                    int variant = _options.HarryVariants[variantIndex];
                    if ((variant >= 0) && (variant < harryDeck.Variants.Length))
                    {
                        bool authorized = AppManager.Instance.IsAuthorized(harryDeck.Variants[variant].Products);
                        if (authorized)
                        {
                            tempVariants.Add(variant);
                        }
                        else
                        {
                            saveAfterSanitize = true;
                        }
                    }
                    else
                    {
                        saveAfterSanitize = true;
                    }
                }

                if (saveAfterSanitize)
                {
                    _options.HarryVariants.Clear();
                    _options.HarryVariants.AddRange(tempVariants);
                }
            }

            for (int characterVariantSection = 0; characterVariantSection < 2; ++characterVariantSection)
            {
                if (_options.Characters[characterVariantSection] == CharacterId.Undefined) { continue; }
                if (_options.Variants[characterVariantSection] == null) { continue; }

                tempVariants.Clear();
                saveAfterSanitize = false;
                CharacterId selectedId = _options.Characters[characterVariantSection];
                // Guards the deck lookup. An id outside the table resets the slot to Undefined,
                // and the empty temporary list then clears its variants.
                if ((selectedId > CharacterId.Undefined) && (selectedId < (CharacterId)StaticData.CharacterDecks.Length))
                {
                    var deck = StaticData.CharacterDecks[(int)_options.Characters[characterVariantSection]];
                    tempVariants.Clear();
                    for (int variantIndex = 0; variantIndex < _options.Variants[characterVariantSection].Variants.Count; ++variantIndex)
                    {
                        int variant = _options.Variants[characterVariantSection].Variants[variantIndex];
                        if ((variant >= 0) && (variant < deck.Variants.Length))
                        {
                            bool authorized = AppManager.Instance.IsAuthorized(deck.Variants[variant].Products);
                            if (authorized)
                            {
                                tempVariants.Add(variant);
                            }
                            else
                            {
                                saveAfterSanitize = true;
                            }
                        }
                        else
                        {
                            Debug.LogFormat("Remove invalid variant {0} from {1}", variant, _options.Characters[characterVariantSection]);
                            saveAfterSanitize = true;
                        }
                    }
                }
                else
                {
                    _options.Characters[characterVariantSection] = CharacterId.Undefined;
                    saveAfterSanitize = true;
                }

                if (saveAfterSanitize)
                {
                    _options.Variants[characterVariantSection].Variants.Clear();
                    _options.Variants[characterVariantSection].Variants.AddRange(tempVariants);
                }
            }

            SaveOptions();
        }

        /// <summary>
        /// Shows either the solitaire-only groups (characters, difficulty, Harry section) or the
        /// multiplayer groups (player count, table talk), depending on game type. For Solitaire it
        /// re-sanitizes variants and rebuilds all three variant sections. Every type but Online
        /// hides the private-game toggle, and the hosted-game info section is always hidden. It
        /// runs under suppression because rebuilding the sections sets toggle values.
        /// </summary>
        private void UpdateVisibility()
        {
            _suppressChangeEvents += 1;

            for (int i = 0; i < _numberOfPlayersElements.Length; i++)
            {
                _numberOfPlayersElements[i].SetActive(_options.GameType != GameType.Solitaire);
            }
            for (int i = 0; i < _tableTalkElements.Length; i++)
            {
                _tableTalkElements[i].SetActive(_options.GameType != GameType.Solitaire);
            }
            for (int i = 0; i < _characterElements.Length; i++)
            {
                _characterElements[i].SetActive(_options.GameType == GameType.Solitaire);
            }
            for (int i = 0; i < _solitaireDifficultyElements.Length; i++)
            {
                _solitaireDifficultyElements[i].SetActive(_options.GameType == GameType.Solitaire);
            }
            _harrySolitaireSection.gameObject.SetActive(_options.GameType == GameType.Solitaire);

            switch (_options.GameType)
            {
                case GameType.Solitaire:
                    SanitizeVariants();

                    SetupVariantSection(_harryVariantToggles, CharacterId.HarryDresden, _options.HarryVariants, OnHarryVariantToggled);

                    SetupVariantSection(_characterVariantToggleSections[0], _options.Characters[0], _options.Variants[0].Variants, OnCharacter0VariantToggled);
                    SetupVariantSection(_characterVariantToggleSections[1], _options.Characters[1], _options.Variants[1].Variants, OnCharacter1VariantToggled);

                    _privateGameToggleSection.SetActive(false);

                    break;
                case GameType.Hotseat:
                    _privateGameToggleSection.SetActive(false);
                    break;
                case GameType.Lan:
                    _privateGameToggleSection.SetActive(false);
                    break;
                case GameType.Direct:
                    _privateGameToggleSection.SetActive(false);
                    break;
                case GameType.Online:
                    break;
            }

            UpdateTitle();
            _hostedGameInfoSection.SetActive(false);

            _suppressChangeEvents -= 1;
        }

        private void OnDestroy()
        {
            // Releases the book-back art requested in Start.
            AssetBundleWrangler.Instance.UnloadBookBacks();
        }
    }
}
