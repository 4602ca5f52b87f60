/*
 * Lists internet games found by InternetDiscovery, filtered by the selected books and a
 * player-count range, and lets the player pick one to join. Setup resets the filters, subscribes
 * OnServerInformationReceived and starts discovery. Each batch of advertise messages either
 * creates a GameHostInformation in _games plus a GameListEntry row, or refreshes an existing one,
 * and Update drops games that have not been heard from recently. Book toggles are built only once
 * InitializeBookBacks supplies card-back art, and any filter change reruns discovery.
 * OnConnectButton stops discovery, stores the chosen host in AppManager.LanHostSelection and moves
 * to the direct-join screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Net;
using MIMELIO.UI;
using MIMELIO.Data;
using MIMELIO.AssetList;
using MIMELIO.Core;
using TMPro;

namespace MIMELIO.JoinInternetGameScreen {

    public class PublicGamesPanel : MonoBehaviour
    {
        [Header("Public Games")]
        [SerializeField] private ScrollRect	        _bookSelectionList;
        [SerializeField] private Slider	            _minPlayersSlider           = null;
        [SerializeField] private TextMeshProUGUI	_minPlayersValue            = null;
        [SerializeField] private Slider	            _maxPlayersSlider           = null;
        [SerializeField] private TextMeshProUGUI	_maxPlayersValue            = null;
        [SerializeField] private Toggle	            _spectatorToggle            = null;
        [SerializeField] private Button	            _publicConnectButton        = null;
        [SerializeField] private ScrollRect         _gameList                   = null;
        [SerializeField] private GameListEntry      _listEntryTemplate          = null;
        [SerializeField] private BookSelectionToggle _bookSelectionTemplate     = null;
        [SerializeField] private GameObject         _hostInfoSection            = null;
        [SerializeField] private TextMeshProUGUI[]  _hostInfoAddresses          = null;
        [SerializeField] private TextMeshProUGUI    _hostVersion                = null;

        /// <summary>
        /// Keyed by game id for lookup, while _gameIds holds the same ids in arrival order for
        /// iteration. Both are added to together in OnServerInformationReceived and removed from
        /// together in Update, so they must stay in step.
        /// </summary>
        private Dictionary<string,GameHostInformation> _games = new Dictionary<string, GameHostInformation>();
        private List<string> _gameIds = new List<string>();

        /// <summary>
        /// Id of the game whose row is toggled on, or null. It is set by OnSelectedServerChanged
        /// and read to enable the connect button and to show endpoints that arrive late.
        /// </summary>
        private string      _selectedGame = null;

        private BookBackAssets	_bookBackAssets;
        /// <summary>
        /// False until InitializeBookBacks runs, and reset by every Setup. While it is false,
        /// UpdateEntry leaves book art unset on rows.
        /// </summary>
        private bool            _bookArtInitialized;

        private NetworkGameOptions  _options;
        private bool		        _isStarted;
        /// <summary>
        /// A counter rather than a flag, so suppressions can nest. While it is above zero, the
        /// slider, book and player-count handlers return early.
        /// </summary>
        private int 		        _suppressChanges = 0;

        private int _minPlayers = 2;
        private int _maxPlayers = 5;
        /// <summary>
        /// The current filters passed to DiscoverServers; the empty book array is the starting
        /// filter.
        /// </summary>
        private int[] _books = new int[] {};

        private void Awake()
        {
        }

        private void Start()
        {
            _isStarted = true;
            // Setup runs here rather than in the first OnEnable, because that OnEnable comes
            // before Start while _isStarted is still false. Later re-enables call Setup from
            // OnEnable.
            Setup();
        }

        private void OnEnable()
        {
            if (_isStarted)
            {
                Setup();
            }
        }

        private void Setup()
        {
            _bookArtInitialized = false;

            // Raised so that any slider change events caused by the assignments below return early
            // instead of each starting a search.
            _suppressChanges++;

            _minPlayersSlider.value = 2f;
            _maxPlayersSlider.value = 5f;
            _books = new int[] {};

            // Subscribing and the first search happen only with connectivity. OnDisable
            // unsubscribes unconditionally, and removing a handler that was never added has no
            // effect on a C# event.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                InternetDiscovery.Instance.OnServerInformation += OnServerInformationReceived;
                InternetDiscovery.Instance.DiscoverServers(string.Empty, _books, _minPlayers, _maxPlayers);
            }

            // Clears any host chosen earlier, so a stale selection is not carried forward if
            // Connect is pressed with no row selected.
            AppManager.Instance.LanHostSelection = null;

            // Kept so that OnConnectButton can clear the password on these options.
            _options = AppManager.Instance.Options.NetworkGameOptions;

            _suppressChanges--;
        }

        private void Update()
        {
            // Stale ids are gathered first and removed afterwards, because removing from _gameIds
            // inside this loop would shift the indices and skip the next id.
            List<string> staleGames = new List<string>();

            for (int i = 0; i < _gameIds.Count; i++)
            {
                GameHostInformation knownGame;
                if (_games.TryGetValue(_gameIds[i], out knownGame))
                {
                    float elapsed = Time.unscaledTime - knownGame.receiveTime;
                    // A game is dropped once no advertisement has refreshed its receiveTime for
                    // more than five discovery update intervals. For example, with a 2-second
                    // interval, a game silent for over 10 seconds is removed.
                    if (elapsed > InternetDiscovery.Instance.UpdateInterval * 5f)
                        staleGames.Add(_gameIds[i]);
                }
            }

            for (int i = 0; i < staleGames.Count; i++)
            {
                for (int j = 0; j < _gameList.content.childCount; j++)
                {
                    GameListEntry listEntry = _gameList.content.GetChild(j).GetComponent<GameListEntry>();
                    // Only active rows are checked. Destroy takes effect at the end of the frame,
                    // so childCount and the child indices stay valid during this loop.
                    if (listEntry.gameObject.activeSelf && listEntry.HostInfo.Id == staleGames[i])
                        Destroy(listEntry.gameObject);
                }

                _gameIds.Remove(staleGames[i]);
                _games.Remove(staleGames[i]);
            }
        }

        private void OnDisable()
        {
            InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
            // Removes the book toggles that InitializeBookBacks created, so the next call after
            // re-enabling does not add a second set. Game rows are kept here and are pruned by
            // Update once they go stale.
            for (int i = 0; i < _bookSelectionList.content.childCount; i++)
            {
                BookSelectionToggle bookEntry = _bookSelectionList.content.GetChild(i).GetComponent<BookSelectionToggle>();
                if (bookEntry.gameObject.activeSelf)
                    Destroy(bookEntry.gameObject);
            }
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// Called when card-back art becomes available. Rows created before this point had no book
        /// art, so they are refreshed first; then a toggle is built for each book index that has
        /// both a card back and an enabled deck.
        /// </summary>
        public void InitializeBookBacks(BookBackAssets assetList)
        {
            _bookBackAssets = assetList;
            _bookArtInitialized = true;

            for (int i = 0; i < _gameList.content.childCount; i++)
            {
                GameListEntry bookEntry = _gameList.content.GetChild(i).GetComponent<GameListEntry>();
                if (bookEntry.isActiveAndEnabled)
                {
                    bookEntry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[(int)bookEntry.HostInfo.Book]
                        , StaticData.BookDecks[(int)bookEntry.HostInfo.Book].StringKey + "-Title");
                }
            }

            // Indices 0 to 17 are tried. An index past either array, one with a null card back or
            // deck, or one whose deck is disabled gets no toggle.
            for (int i = 0; i < 18; i++)
            {
                if (i < StaticData.BookDecks.Length &&
                    i < _bookBackAssets.CardBacks.Length &&
                    _bookBackAssets.CardBacks[i] != null &&
                    StaticData.BookDecks[i] != null &&
                    StaticData.BookDecks[i].Enabled)
                {
                    BookSelectionToggle bookEntry = Instantiate(_bookSelectionTemplate, _bookSelectionList.content.transform);
                    bookEntry.gameObject.SetActive(true);

                    bookEntry.BookId = (BookId)i;
                    bookEntry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[i], StaticData.BookDecks[i].StringKey + "-Title");

                    // A toggle is marked locked when AppManager does not authorize the deck's
                    // products, but its listener is still attached.
                    bookEntry.Locked = !AppManager.Instance.IsAuthorized(StaticData.BookDecks[i].Products);
                    bookEntry.GetComponent<Toggle>().onValueChanged.AddListener(OnBookSelectionToggled);
                    
                    Debug.LogFormat("Book {0} locked={1}", (BookId)i, bookEntry.Locked);
                }
            }
        }

        /// <summary>
        /// Stops discovery before ScreenManager leaves the screen. The connectivity check mirrors
        /// Setup, which only started discovery when the internet was reachable.
        /// </summary>
        public void OnBackButton()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
                InternetDiscovery.Instance.StopDiscovery();
            }
        }

        public void OnConnectButton()
        {
            _options.Password = string.Empty;

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                InternetDiscovery.Instance.OnServerInformation -= OnServerInformationReceived;
                InternetDiscovery.Instance.StopDiscovery();
            }

            // The selected row is found through the list's ToggleGroup, and every active toggle is
            // written to LanHostSelection in turn. With several on, the last one wins; with none
            // on, the null set in Setup stays.
            ToggleGroup toggleGroup = _gameList.content.GetComponent<ToggleGroup>();
            if (toggleGroup.AnyTogglesOn())
            {
                IEnumerable<Toggle> toggles = toggleGroup.ActiveToggles();
                foreach(Toggle toggle in toggles)
                {
                    GameListEntry entry = toggle.GetComponent<GameListEntry>();
                    GameHostInformation host = entry.HostInfo;

                    AppManager.Instance.LanHostSelection = host;
                }
            }

            // The spectator choice is saved together with the options before the fade, so the
            // setting is persisted when the next screen opens.
            AppManager.Instance.Options.NetworkGameOptions.Spectator = _spectatorToggle.isOn;
            AppManager.Instance.SaveOptions();

            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinDirectGame);
        }

        public void OnConnectValueChange()
        {
            // Connect is enabled only while a game id is selected; a null or empty id disables it.
            bool gameSelected = !string.IsNullOrEmpty(_selectedGame);
            _publicConnectButton.interactable = gameSelected;
        }

        /// <summary>
        /// Shows endpoint idx as "address, port N". Indices beyond the label array are ignored, so
        /// any extra endpoints stay unseen.
        /// </summary>
        public void SetHostEndpoint(int idx, ServiceEndpoint endpoint)
        {
            if (idx >= _hostInfoAddresses.Length)
                return;

            _hostInfoAddresses[idx].gameObject.SetActive(true);
            _hostInfoAddresses[idx].text = endpoint.address + ", port " + endpoint.port.ToString();
        }

        /// <summary>
        /// The isOn argument is ignored because the whole filter is rebuilt from every active book
        /// toggle. For example, toggles for books 1 and 4 give _books = [1, 4], and all toggles off
        /// give an empty array.
        /// </summary>
        public void OnBookSelectionToggled(bool isOn)
        {
            if (_suppressChanges > 0)
                return;

            // Compose the current book selection.
            List<int> books = new List<int>(18);

            for (int i = 0; i < _bookSelectionList.content.childCount; i++)
            {
                BookSelectionToggle bookEntry = _bookSelectionList.content.GetChild(i).GetComponent<BookSelectionToggle>();
                if (bookEntry.gameObject.activeSelf)
                {
                    Toggle toggle = bookEntry.GetComponent<Toggle>();
                    if (toggle.isOn)
                    {
                        books.Add((int)bookEntry.BookId);
                    }
                }
            }
            _books = books.ToArray();
            SearchGames();
        }

        public void OnMinPlayersSliderChanged()
        {
            if (_suppressChanges > 0)
                return;

            // The slider's float value is truncated to an int, so 3.9 becomes 3.
            OnMinPlayersChanged((int)_minPlayersSlider.value);
        }

        public void OnMinPlayersChanged(int value)
        {
            // The value is stored even while changes are suppressed; only the label update and the
            // search are skipped.
            _minPlayers = value;

            if (_suppressChanges > 0)
                return;

            // Zero shows an empty label rather than "0".
            if (value != 0)
            {
                _minPlayersValue.text = value.ToString();
            }
            else
            {
                _minPlayersValue.text = string.Empty;
            }
            SearchGames();
        }

        public void OnMaxPlayersSliderChanged()
        {
            if (_suppressChanges > 0)
                return;

            OnMaxPlayersChanged((int)_maxPlayersSlider.value);
        }

        public void OnMaxPlayersChanged(int value)
        {
            _maxPlayers = value;

            if (_suppressChanges > 0)
                return;

            // As with the minimum, zero leaves the label blank, and the new range triggers a
            // search.
            if (value != 0)
            {
                _maxPlayersValue.text = value.ToString();
            }
            else
            {
                _maxPlayersValue.text = string.Empty;
            }
            SearchGames();
        }

        /// <summary>
        /// Restarts discovery with the current books and player range. Without connectivity nothing
        /// happens, and the list keeps its rows until Update prunes them.
        /// </summary>
        private void SearchGames()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                InternetDiscovery.Instance.DiscoverServers(string.Empty, _books, _minPlayers, _maxPlayers);
            }
        }

        /// <summary>
        /// Runs on every row toggle change. With a row on, the panel shows that host's endpoints
        /// and version and remembers its id; with none on, the selection is cleared. In both cases
        /// the connect button state is refreshed.
        /// </summary>
        public void OnSelectedServerChanged(bool isOn)
        {
            ToggleGroup toggleGroup = _gameList.content.GetComponent<ToggleGroup>();
            if (toggleGroup.AnyTogglesOn())
            {
                // Get first (only) active toggle.
                IEnumerable<Toggle> toggles = toggleGroup.ActiveToggles();
                foreach(Toggle toggle in toggles)
                {
                    GameListEntry entry = toggle.GetComponent<GameListEntry>();
                    GameHostInformation host = entry.HostInfo;

                    // Example: a host with two endpoints and three address labels shows labels 0
                    // and 1 and hides label 2, which clears an endpoint left over from a
                    // previously selected host.
                    int i = 0;
                    foreach(ServiceEndpoint endpoint in host.Endpoints)
                    {
                        SetHostEndpoint(i, endpoint);
                        ++i;
                    }

                    // We may have to remove other endpoints if we have added them before.
                    for (; i < _hostInfoAddresses.Length; i++)
                    {
                        _hostInfoAddresses[i].gameObject.SetActive(false);
                    }

                    _hostVersion.text = host.Version;
                    _selectedGame = host.Id;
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
        /// Redraws a row from info. Book art is set only after InitializeBookBacks, then one
        /// portrait is set per character, with Undefined characters getting AppManager's random
        /// portrait.
        /// </summary>
        private void UpdateEntry(GameListEntry entry, GameHostInformation info)
        {
            if (_bookArtInitialized)
            {
                entry.SetBookSpriteAndTitle(_bookBackAssets.CardBacks[(int)info.Book]
                    , StaticData.BookDecks[(int)info.Book].StringKey + "-Title");
            }

            int i = 0;
            for (; i < info.Characters.Count; i++)
            {
                Sprite sprite;
                if (info.Characters[i] != CharacterId.Undefined)
                {
                    sprite = AppManager.Instance.GetCirclePortrait(info.Characters[i], null);
                }
                else
                {
                    sprite = AppManager.Instance.RandomCharacterPortrait;
                }
                entry.SetCharacterPortrait(i, sprite);
            }

            //  Reset remaining character portrait slots.
            for (; i < 5; i++)
            {
                entry.DisableCharacterPortrait(i);
            }
        }

        /// <summary>
        /// Handles one batch of advertise messages. An id not seen before creates a
        /// GameHostInformation and a row, while a known id updates the stored record in place and
        /// redraws its row.
        /// </summary>
        private void OnServerInformationReceived(InternetAdvertiseMessage[] games)
        {
            GameHostInformation game;

            for (int i = 0; i < games.Length; i++)
            {
                InternetAdvertiseMessage msg = games[i];
                string id = msg.game_id;

                // The character list is built before the branch because both the new-game path and
                // the update path use it.
                List<CharacterId> characters = new List<CharacterId>(msg.characters.Length);
                for (int j = 0; j < msg.characters.Length; j++)
                {
                    characters.Add((CharacterId)msg.characters[j]);
                }

                if (!_games.TryGetValue(id, out game))
                {
                    game = new GameHostInformation() { Id = id
                                                    , Book = (BookId)msg.book
                                                    , NumberOfPlayers = msg.num_players
                                                    , CurrentPlayers = msg.player_count
                                                    , Difficulty = (Difficulty)msg.difficulty
                                                    , TableTalkMode = (TableTalkMode)msg.table_talk
                                                    , Characters = characters
                                                    , receiveTime = Time.unscaledTime };
                    // The first endpoint comes from this message; later messages for the same id
                    // can add more.
                    game.Endpoints.Add(new ServiceEndpoint() { address = msg.game_address, port = msg.game_port });

                    GameListEntry entry = Instantiate(_listEntryTemplate, _gameList.content);
                    entry.HostInfo = game;
                    entry.gameObject.SetActive(true);

                    // Joining the list's ToggleGroup is what lets OnSelectedServerChanged and
                    // OnConnectButton find the selection, and the listener reports each change.
                    entry.GetComponent<Toggle>().group = _gameList.content.GetComponent<ToggleGroup>();
                    entry.GetComponent<Toggle>().onValueChanged.AddListener(OnSelectedServerChanged);

                    UpdateEntry(entry, game);

                    // The id is added only after the row is set up, and _games and _gameIds
                    // receive it together.
                    _games.Add(id, game);
                    _gameIds.Add(id);
                }
                else
                {
                    ServiceEndpoint newEndpoint = new ServiceEndpoint() { address = msg.game_address, port = msg.game_port };
                    // A game seen at a new address or port gains an endpoint. If it is the
                    // selected game, the new address label is shown at that endpoint's index.
                    if (!game.Endpoints.Contains(newEndpoint))
                    {
                        game.Endpoints.Add(newEndpoint);
                        if (!string.IsNullOrEmpty(_selectedGame) && _selectedGame == id)
                        {
                            SetHostEndpoint(game.Endpoints.Count - 1, newEndpoint);
                        }
                    }
                    game.CurrentPlayers = msg.player_count;
                    game.Characters = characters;
                    // Refreshing receiveTime stops Update from treating the game as stale.
                    game.receiveTime = Time.unscaledTime;
                    game.Book = (BookId)msg.book;
                    game.NumberOfPlayers = msg.num_players;
                    game.Difficulty = (Difficulty)msg.difficulty;
                    game.TableTalkMode = (TableTalkMode)msg.table_talk;

                    for (int j = 0; j < _gameList.content.childCount; j++)
                    {
                        GameListEntry bookEntry = _gameList.content.GetChild(j).GetComponent<GameListEntry>();
                        // The row whose HostInfo matches this game is redrawn; inactive rows are
                        // skipped.
                        if (bookEntry.isActiveAndEnabled && bookEntry.HostInfo == game)
                        {
                            UpdateEntry(bookEntry, game);
                        }
                    }
                }
            }

        }
    }

}
