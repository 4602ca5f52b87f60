/*
 * Lists games advertised on the local network and lets the player pick one and go on to the
 * direct-join screen. While the panel is enabled and the device has a network, it listens to
 * LanDiscovery broadcasts. OnServerInformationReceived creates one list entry per new game id, or
 * merges fresh data into the existing record. Update drops hosts that have stopped broadcasting.
 * Selecting an entry through its toggle fills the host detail section and enables Connect.
 * OnConnectButton then saves the typed options, stores the chosen host on AppManager and switches
 * screens.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.AssetList;
using System.Collections.Generic;
using MIMELIO.Net.Discovery;
using MIMELIO.Net;

namespace MIMELIO.JoinInternetGameScreen
{
    /// <summary>
    /// This is the panel that lists the games found on the local network
    /// </summary>
    public class LANGamesPanel : MonoBehaviour
    {
        [Header("Connect Info")]
        [SerializeField] private TMP_InputField _passwordField;
        [SerializeField] private TMP_InputField _playerNameField;
        [SerializeField] private Toggle _spectatorToggle;
        [SerializeField] private Button _connectButton;

        [Header("Found Games")]
        [SerializeField] private ScrollRect _gameList;
        [SerializeField] private LANGameListEntry _listEntryTemplate;

        [Header("Selected Host Info")]
        [SerializeField] private GameObject _hostInfoSection;
        [SerializeField] private TextMeshProUGUI _hostInfoName;
        [SerializeField] private TextMeshProUGUI[] _hostInfoAddresses;
        [SerializeField] private TextMeshProUGUI _hostVersion;

        /// <summary>
        /// Id of the game whose toggle is on, or null when none is; this drives whether the Connect
        /// button can be used.
        /// </summary>
        private string _selectedGame;
        private BookBackAssets _bookBackAssets;
        private bool _bookArtInitialized;
        private NetworkGameOptions _options;
        /// <summary>
        /// Set in Start so that OnEnable can tell a later re-enable apart from the first
        /// activation.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// Known games by id, paired with an id list that Update walks; both are added to and
        /// removed from together.
        /// </summary>
        private Dictionary<string, GameHostInformation> _games = new Dictionary<string, GameHostInformation>();
        private List<string> _gameIds = new List<string>();


        void Awake()
        {
        }

        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so the flag keeps Setup from
        /// running twice then; later re-enables run Setup to resubscribe after OnDisable
        /// unsubscribed.
        /// </summary>
        private void OnEnable()
        {
            if (_isStarted)
            {
                Setup();
            }
        }

        private void Start()
        {
            _isStarted = true;

            Setup();
        }

        private void Setup()
        {
            // Discovery is started and subscribed to only when some network is reachable;
            // otherwise the list stays empty.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                LanDiscovery.Instance.OnServerInformation += OnServerInformationReceived;
                LanDiscovery.Instance.DiscoverServers("MIMELIO", Application.version);
            }

            // Clears any earlier choice, so leaving by Connect with nothing selected passes no
            // host on.
            AppManager.Instance.LanHostSelection = null;

            _options = AppManager.Instance.Options.NetworkGameOptions;
            _passwordField.text = _options.Password;

            if (Social.Active != null)
            {
                // An authenticated platform user's name takes precedence over the saved player
                // name.
                _playerNameField.text = Social.Active.localUser.authenticated ? Social.Active.localUser.userName : _options.PlayerName;
            }
            else
            {
                _playerNameField.text = _options.PlayerName;
            }
        }

        /// <summary>
        /// Expires hosts whose last broadcast is too old. Ids are gathered first and removed in a
        /// second pass, so the id list is not changed while it is being iterated.
        /// </summary>
        private void Update()
        {
            List<string> removeIds = new List<string>();
            for (int i = 0; i < _gameIds.Count; ++i)
            {
                GameHostInformation hostInfo;
                if (_games.TryGetValue(_gameIds[i], out hostInfo))
                {
                    float delta = Time.unscaledTime - hostInfo.receiveTime;
                    // A host counts as gone after five broadcast intervals of silence; with a
                    // two-second interval, a host not heard from for more than ten seconds is
                    // dropped.
                    if (delta > LanDiscovery.Instance.BroadcastInterval * 5.0f)
                    {
                        removeIds.Add(_gameIds[i]);
                    }
                }
            }

            for (int i = 0; i < removeIds.Count; ++i)
            {
                string id = removeIds[i];
                _gameIds.Remove(id);
                _games.Remove(id);

                // Destroys the first active list row that shows this id; Destroy takes effect at
                // the end of the frame.
                for (int j = 0; j < _gameList.content.childCount; ++j)
                {
                    LANGameListEntry host = _gameList.content.GetChild(j).GetComponent<LANGameListEntry>();
                    if (host != null && host.isActiveAndEnabled && host.HostInfo != null && host.HostInfo.Id == id)
                    {
                        Destroy(host.gameObject);
                        break;
                    }
                }
            }


        }

        private void OnDisable()
        {
            LanDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// Book art can arrive after rows already exist, so this back-fills their book sprite and
        /// title; rows created later get it in UpdateEntry once the flag is set.
        /// </summary>
        public void InitializeBookBacks(BookBackAssets assetList)
        {
            _bookBackAssets   = assetList;
            _bookArtInitialized = true;

            for (int i = 0; i < _gameList.content.childCount; ++i)
            {
                LANGameListEntry entry = _gameList.content.GetChild(i).GetComponent<LANGameListEntry>();
                if (entry != null && entry.isActiveAndEnabled && entry.HostInfo != null && HasBookArt(entry.HostInfo.Book))
                {
                    // The book id indexes both the card-back sprites and the deck data; HasBookArt
                    // has already checked both bounds.
                    entry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[(int)entry.HostInfo.Book], StaticData.BookDecks[(int)entry.HostInfo.Book].StringKey + "-Title");
                }
            }
        }

        public void OnBackButton()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                LanDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
                LanDiscovery.Instance.StopDiscovery();
            }
        }

        public void OnConnectButton()
        {
            // Trimmed values are stored in the network options before SaveOptions, so the next
            // visit starts with them.
            _options.Password = _passwordField.text.Trim();
            _options.PlayerName = _playerNameField.text.Trim();

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                LanDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
                LanDiscovery.Instance.StopDiscovery();
            }

            // The selection is read from the list's toggle group; with several toggles on, the
            // last one visited wins, and with none on, the host selection stays null from Setup.
            ToggleGroup toggles = _gameList.content.GetComponent<ToggleGroup>();
            if (toggles.AnyTogglesOn())
            {
                var act = toggles.ActiveToggles();
                foreach (var a in act)
                {
                    LANGameListEntry entry = a.GetComponent<LANGameListEntry>();
                    GameHostInformation hostInfo = entry.HostInfo;
                    AppManager.Instance.LanHostSelection = hostInfo;
                }
            }

            AppManager.Instance.Options.NetworkGameOptions.Spectator = _spectatorToggle.isOn;

            AppManager.Instance.SaveOptions();
            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinDirectGame);
        }

        /// <summary>
        /// Connect is usable only when a game is selected and the trimmed player name has at least
        /// three characters; for example, "  ab " trims to "ab", length 2, and stays disabled.
        /// </summary>
        public void OnConnectValueChange()
        {
            bool interactable = !string.IsNullOrEmpty(_selectedGame);
            interactable &= _playerNameField.text.Trim().Length >= 3;
            _connectButton.interactable = interactable;
        }


        public void SetHostEndpoint(int idx, ServiceEndpoint endpoint)
        {
            // Endpoints beyond the number of address labels are not shown.
            if (idx >= _hostInfoAddresses.Length)
            {
                return;
            }

            if (_hostInfoAddresses != null && _hostInfoAddresses[idx] != null && _hostInfoAddresses[idx].gameObject != null)
            {
                _hostInfoAddresses[idx].gameObject.SetActive(true);
                _hostInfoAddresses[idx].text = endpoint.address + ", port " + endpoint.port;
            }
        }

        /// <summary>
        /// Only a toggle turning on triggers a refresh; the matching off event from the previously
        /// selected row is ignored, and the detail section reads the group state instead.
        /// </summary>
        public void OnServerToggle(bool isOn)
        {
            if (isOn)
            {
                OnSelectedServerChanged();
            }
        }

        /// <summary>
        /// Fills the detail section from the active toggle's host: name, one label per endpoint,
        /// and version. It records the selected id, then re-evaluates the Connect button.
        /// </summary>
        public void OnSelectedServerChanged()
        {
            ToggleGroup toggles = _gameList.content.GetComponent<ToggleGroup>();
            if (toggles.AnyTogglesOn())
            {
                var act = toggles.ActiveToggles();
                foreach (var a in act)
                {
                    LANGameListEntry entry = a.GetComponent<LANGameListEntry>();
                    GameHostInformation hostInfo = entry.HostInfo;

                    _hostInfoName.text = hostInfo.Name;
                    int idx = 0;
                    foreach(ServiceEndpoint endpoint in hostInfo.Endpoints)
                    {
                        SetHostEndpoint(idx, endpoint);
                        ++idx;
                    }

                    // Hides labels left over from a host that had more endpoints, so stale
                    // addresses do not remain visible.
                    for(; idx < _hostInfoAddresses.Length; ++idx)
                    {
                        _hostInfoAddresses[idx].gameObject.SetActive(false);
                    }

                    _hostVersion.text = hostInfo.Version;

                    _selectedGame = hostInfo.Id;
                    break;
                }
            }
            else
            {
                _selectedGame = null;
            }

            OnConnectValueChange();
        }

        /// <summary>
        /// Checks the book index against both the card-back list and the deck table. The
        /// ICollection cast gives a Count for either an array or a list; for example, index 3 with
        /// only three card backs returns false, and no art is set.
        /// </summary>
        private bool HasBookArt(BookId book)
        {
            int idx = (int)book;
            return idx >= 0
                && idx < ((System.Collections.ICollection)_bookBackAssets.CardBacks).Count
                && idx < ((System.Collections.ICollection)StaticData.BookDecks).Count;
        }

        /// <summary>
        /// Applies book art when available and fills up to five portrait slots, using a random
        /// portrait for undefined characters. Slots beyond the character count are hidden; for
        /// example, three characters fill slots 0 to 2 and hide slots 3 and 4.
        /// </summary>
        private void UpdateEntry(LANGameListEntry entry, GameHostInformation info)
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

            // Stuff that can change after creation
            entry.CurrentPlayers = info.CurrentPlayers;
        }

        /// <summary>
        /// Handles one discovery broadcast; the payload is JSON describing the game. A new id gets
        /// a host record with its first endpoint and a new list row. A known id gets any new
        /// endpoint, refreshed fields, and a new receive time, which keeps Update from expiring it.
        /// </summary>
        private void OnServerInformationReceived(string gameId, string gameName, string version, int port, string payload, string remoteAddress)
        {
            MIMELIOServerAdvertisementInfo advertiseInfo = JsonUtility.FromJson<MIMELIOServerAdvertisementInfo>(payload);

            GameHostInformation hostInfo;
            if (!_games.TryGetValue(gameId, out hostInfo))
            {
                hostInfo = new GameHostInformation
                {
                    Id = gameId,
                    Name = gameName,
                    Version = version,
                    Book = advertiseInfo.Book,
                    NumberOfPlayers = advertiseInfo.NumberOfPlayers,
                    CurrentPlayers = advertiseInfo.CurrentPlayers,
                    Difficulty = advertiseInfo.Difficulty,
                    TableTalkMode = advertiseInfo.TableTalkMode,
                    Characters = advertiseInfo.CharacterIds,
                    receiveTime = Time.unscaledTime
                };

                ServiceEndpoint e = new ServiceEndpoint
                {
                    address = remoteAddress,
                    port = port
                };

                hostInfo.Endpoints.Add(e);


                // The row is cloned from the template under the list content; it is activated
                // explicitly, since the clone keeps the template's active state.
                LANGameListEntry entry = Instantiate(_listEntryTemplate, _gameList.content);
                entry.HostInfo = hostInfo;
                entry.gameObject.SetActive(true);
                // Joining the shared toggle group makes the rows mutually exclusive, and the
                // listener routes selection changes to OnServerToggle.
                entry.GetComponent<Toggle>().group = _gameList.content.gameObject.GetComponent<ToggleGroup>();
                entry.GetComponent<Toggle>().onValueChanged.AddListener(OnServerToggle);
                UpdateEntry(entry, hostInfo);

                _games.Add(gameId, hostInfo);
                _gameIds.Add(gameId);
            }
            else
            {
                ServiceEndpoint e = new ServiceEndpoint
                {
                    address = remoteAddress,
                    port = port
                };

                // A host reachable at several addresses sends one broadcast per address; each new
                // address is appended, and it is shown right away if that host is the selected
                // one.
                if (!hostInfo.Endpoints.Contains(e))
                {
                    hostInfo.Endpoints.Add(e);
                    if (!string.IsNullOrEmpty(_selectedGame) && _selectedGame == gameId)
                    {
                        // Add to UI if this is the one selected!
                        SetHostEndpoint(hostInfo.Endpoints.Count - 1, e);
                    }
                }
                // The row's HostInfo is this same record, so these assignments are already visible
                // to it; only what UpdateEntry rewrites is redrawn.
                hostInfo.CurrentPlayers = advertiseInfo.CurrentPlayers;
                hostInfo.Characters = advertiseInfo.CharacterIds;
                hostInfo.receiveTime = Time.unscaledTime;

                hostInfo.Book = advertiseInfo.Book;
                hostInfo.NumberOfPlayers = advertiseInfo.NumberOfPlayers;
                hostInfo.Difficulty = advertiseInfo.Difficulty;
                hostInfo.TableTalkMode = advertiseInfo.TableTalkMode;

                // Every active row showing this id is refreshed, covering its portraits, book art
                // and current player count.
                if (_gameList != null && _gameList.content != null)
                {
                    // Find the game and see if it needs an update
                    for (int i = 0; i < _gameList.content.childCount; ++i)
                    {
                        LANGameListEntry entry = _gameList.content.GetChild(i).GetComponent<LANGameListEntry>();
                        if (entry != null && entry.isActiveAndEnabled && entry.HostInfo != null && entry.HostInfo.Id == hostInfo.Id)
                        {
                            UpdateEntry(entry, hostInfo);
                        }
                    }
                }
            }
        }
    }
}
