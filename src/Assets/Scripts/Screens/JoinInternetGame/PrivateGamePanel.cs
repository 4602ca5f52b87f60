/*
 * Finds one internet game by its six-character share code and lets the player join it. OnSearch
 * starts InternetDiscovery with the upper-cased code or cancels it, and swaps the search button
 * label and spinner to match. Each result batch goes to OnServerInformationReceived. That method
 * shows the game in a single GameListEntry and enables the connect section, or hides both when the
 * batch is empty. OnConnectButton saves the typed options, passes the shown game to AppManager as
 * the host selection, and switches to the direct-join screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Net;

namespace MIMELIO.JoinInternetGameScreen
{
    /// <summary>
    /// Panel for the "specific game" option
    /// </summary>
    public class PrivateGamePanel : MonoBehaviour
    {
        [SerializeField] [Header("Private Game")]
        private TMP_InputField _gameIdField;
        [SerializeField] private Button _searchButton;
        [SerializeField] private GameObject _searchingSpinner;

        [SerializeField] [Header("Connect Info")]
        private TMP_InputField _playerNameInput;
        [SerializeField] private TMP_InputField _passwordField;
        [SerializeField] private Toggle _spectatorToggle;
        [SerializeField] private GameObject _connectInfoSection;
        [SerializeField] private Button _connectButton;

        [SerializeField] private GameListEntry _gameEntry;

        [SerializeField] private GameObject _hostInfoSection;
        [SerializeField] private TextMeshProUGUI[] _hostInfoAddresses;
        [SerializeField] private TextMeshProUGUI _hostVersion;



        private BookBackAssets _bookBackAssets;
        private bool _bookArtInitialized;
        private NetworkGameOptions _options;
        /// <summary>
        /// The record currently shown in the entry, and its id; a differing id in a result replaces
        /// the record instead of merging into it.
        /// </summary>
        private GameHostInformation _gameInfo;

        private string _gameId;
        private bool _isStarted;
        /// <summary>
        /// True while a search is running; it decides whether OnSearch starts or cancels, and
        /// whether OnDisable stops discovery.
        /// </summary>
        private bool _isDiscovering;


        void Awake()
        {
        }

        private void Start()
        {
            _isStarted = true;
            Setup();
        }

        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so the flag keeps Setup from
        /// running twice; re-enables run Setup to resubscribe after OnDisable unsubscribed.
        /// </summary>
        private void OnEnable()
        {
            if (_isStarted)
            {
                Setup();
            }

        }
        private void Setup()
        {
            // Unlike the LAN panel, this subscribes whether or not a network is reachable;
            // discovery itself starts only when OnSearch is used.
            InternetDiscovery.Instance.OnServerInformation += OnServerInformationReceived;
            AppManager.Instance.LanHostSelection = null;

            _options = AppManager.Instance.Options.NetworkGameOptions;
            _passwordField.text = _options.Password;

            if (Social.Active != null)
            {
                _playerNameInput.text = Social.Active.localUser.authenticated ? Social.Active.localUser.userName : _options.PlayerName;
            }
            else
            {
                _playerNameInput.text = _options.PlayerName;
            }

            _searchingSpinner.SetActive(false);
        }

        /// <summary>
        /// Discovery is stopped only if a search is running, and the flag is reset so the next
        /// OnSearch starts a fresh search.
        /// </summary>
        private void OnDisable()
        {
            InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
            if (_isDiscovering)
            {
                InternetDiscovery.Instance.StopDiscovery();
                _isDiscovering = false;
            }
        }

        private void OnDestroy()
        {
        }

        public void InitializeBookBacks(BookBackAssets assetList)
        {
            _bookBackAssets   = assetList;
            _bookArtInitialized = true;

            if (_gameEntry.isActiveAndEnabled && _gameEntry.HostInfo != null && HasBookArt(_gameEntry.HostInfo.Book))
            {
                _gameEntry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[(int)_gameEntry.HostInfo.Book], StaticData.BookDecks[(int)_gameEntry.HostInfo.Book].StringKey + "-Title");
            }
        }

        public void OnBackButton()
        {
            InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
            InternetDiscovery.Instance.StopDiscovery();
        }

        public void OnConnectButton()
        {
            _options.Password = _passwordField.text.Trim();
            _options.PlayerName = _playerNameInput.text.Trim();
            InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
            InternetDiscovery.Instance.StopDiscovery();

            // The entry is active only after a result has been shown, so an empty search leaves
            // the host selection null from Setup.
            if (_gameEntry.gameObject.activeSelf)
            {
                GameHostInformation hostInfo = _gameEntry.HostInfo;
                AppManager.Instance.LanHostSelection = hostInfo;
            }

            AppManager.Instance.Options.NetworkGameOptions.Spectator = _spectatorToggle.isOn;

            AppManager.Instance.SaveOptions();
            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinDirectGame);
        }

        public void OnConnectValueChange()
        {
            // Connect follows the entry's visibility: a game must be on screen.
            _connectButton.interactable = _gameEntry.gameObject.activeSelf;
        }

        public void OnSearchValueChange()
        {
            // The search is enabled only at exactly six characters, counted before trimming; for
            // example, "ABC12" has 5 and stays disabled.
            _searchButton.interactable = (_gameIdField.text.Length == 6);
        }

        public void SetHostEndpoint(int idx, ServiceEndpoint endpoint)
        {
            if (idx >= _hostInfoAddresses.Length)
            {
                return;
            }

            _hostInfoAddresses[idx].gameObject.SetActive(true);
            _hostInfoAddresses[idx].text = endpoint.address + ", port " + endpoint.port;
        }

        /// <summary>
        /// Acts as a toggle: the first press starts a search and relabels the button as Cancel, and
        /// the second stops discovery, restores the Search label, unlocks the code field and hides
        /// the spinner.
        /// </summary>
        public void OnSearch()
        {
            if (!_isDiscovering)
            {
                // The code is trimmed and upper-cased, so "abc123 " is searched as "ABC123".
                string g = _gameIdField.text.Trim().ToUpper();

                _isDiscovering = true;
                _gameIdField.interactable = false;
                _searchButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.GetString(StringDomain.UI, "Dialog-Cancel");

                InternetDiscovery.Instance.DiscoverServers(g, null);
                _searchingSpinner.SetActive(true);
            }
            else
            {
                _isDiscovering = false;
                InternetDiscovery.Instance.StopDiscovery();
                _searchButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.GetString(StringDomain.UI, "Button-Search");
                _gameIdField.interactable = true;
                _searchingSpinner.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the address labels and version from the entry's current host record, hides unused
        /// labels, then re-evaluates Connect.
        /// </summary>
        public void OnFoundGame()
        {
            GameHostInformation hostInfo = _gameEntry.HostInfo;
            int idx = 0;
            foreach(ServiceEndpoint endpoint in hostInfo.Endpoints)
            {
                SetHostEndpoint(idx, endpoint);
                ++idx;
            }
            for(; idx < _hostInfoAddresses.Length; ++idx)
            {
                _hostInfoAddresses[idx].gameObject.SetActive(false);
            }
            _hostVersion.text = hostInfo.Version;

            OnConnectValueChange();
        }

        private bool HasBookArt(BookId book)
        {
            int idx = (int)book;
            return idx >= 0
                && idx < ((System.Collections.ICollection)_bookBackAssets.CardBacks).Count
                && idx < ((System.Collections.ICollection)StaticData.BookDecks).Count;
        }

        /// <summary>
        /// Applies book art when available and fills up to five portraits, using a random portrait
        /// for undefined characters and hiding the remaining slots; for example, two characters
        /// fill slots 0 and 1 and hide slots 2 to 4.
        /// </summary>
        private void UpdateEntry(GameListEntry entry, GameHostInformation info)
        {
            if (_bookArtInitialized && HasBookArt(info.Book))
            {
                entry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[(int)info.Book], StaticData.BookDecks[(int)info.Book].StringKey + "-Title");
            }

            int i = 0;
            for (; i < info.Characters.Count && i < 5; ++i)
            {
                Sprite sprite;
                if (info.Characters[i] != CharacterId.Undefined)
                {
                    sprite = AppManager.Instance.GetCirclePortrait(info.Characters[i]);
                }
                else
                {
                    sprite = AppManager.Instance.RandomCharacterPortrait;
                }

                entry.SetCharacterPortrait(i, sprite);
            }

            for (; i < 5; ++i)
            {
                entry.DisableCharacterPortrait(i);
            }

        }

        /// <summary>
        /// Receives a whole result batch at a time. With several games in one batch, each replaces
        /// or merges into the single entry in turn, so the last one is what stays shown.
        /// </summary>
        private void OnServerInformationReceived(InternetAdvertiseMessage[] games)
        {
            // An empty batch means the code matched nothing, so the shown game is cleared and
            // Connect is disabled.
            if (games.Length == 0)
            {
                _gameEntry.gameObject.SetActive(false);
                _connectInfoSection.SetActive(false);
                _connectButton.interactable = false;
                _gameInfo = null;
                _gameId = null;

                return;
            }
            for (int i = 0; i < games.Length; ++i)
            {
                InternetAdvertiseMessage game = games[i];
                string gameId = game.game_id;

                // The message carries characters as integers; they are cast to CharacterId for the
                // portrait lookup.
                List<CharacterId> characters = new List<CharacterId>(game.characters.Length);
                for (int j = 0; j < game.characters.Length; ++j)
                {
                    characters.Add((CharacterId)game.characters[j]);
                }

                // A different id means a different game: a fresh record with one endpoint replaces
                // the shown one, and the id is stored last so later results for it merge instead.
                if (_gameId != gameId)
                {
                    _gameInfo = new GameHostInformation
                    {
                        Id = gameId,
                        Book = (BookId)game.book,
                        NumberOfPlayers = game.num_players,
                        CurrentPlayers = game.player_count,
                        Difficulty = (Difficulty)game.difficulty,
                        TableTalkMode = (TableTalkMode)game.table_talk,
                        Characters = characters,
                        receiveTime = Time.unscaledTime
                    };

                    ServiceEndpoint e = new ServiceEndpoint
                    {
                        address = game.game_address,
                        port = game.game_port
                    };

                    _gameInfo.Endpoints.Add(e);

                    _gameEntry.HostInfo = _gameInfo;
                    _gameEntry.gameObject.SetActive(true);
                    _connectInfoSection.SetActive(true);
                    _connectButton.interactable = true;
                    UpdateEntry(_gameEntry, _gameInfo);
                    _gameId = gameId;
                }
                else
                {
                    ServiceEndpoint e = new ServiceEndpoint
                    {
                        address = game.game_address,
                        port = game.game_port
                    };

                    // A new address for the same game is appended and shown in the next address
                    // label.
                    if (!_gameInfo.Endpoints.Contains(e))
                    {
                        _gameInfo.Endpoints.Add(e);
                        SetHostEndpoint(_gameInfo.Endpoints.Count - 1, e);
                    }

                    // The player count and characters can change between results, so they are
                    // refreshed; the entry's count label is not rewritten here, because the
                    // HostInfo setter is not called again.
                    _gameInfo.CurrentPlayers = game.player_count;
                    _gameInfo.Characters = characters;
                    _gameInfo.receiveTime = Time.unscaledTime;

                        // These all shouldn't change
                    _gameInfo.Book = (BookId)game.book;
                    _gameInfo.NumberOfPlayers = game.num_players;
                    _gameInfo.Difficulty = (Difficulty)game.difficulty;
                    _gameInfo.TableTalkMode = (TableTalkMode)game.table_talk;

                    _gameEntry.gameObject.SetActive(true);
                    _connectInfoSection.SetActive(true);
                    _connectButton.interactable = true;
                    UpdateEntry(_gameEntry, _gameInfo);
                }
            }
        }
    }
}
