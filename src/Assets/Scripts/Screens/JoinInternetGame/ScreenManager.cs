/*
 * Runs the tabs of the join-game screen: LAN, public online, private online, Steam and direct
 * connect. Setup picks the visible section from the saved GameType and PrivateGame options, shows
 * a network-unavailable dialog when there is no internet, and registers log and back-button
 * handlers that OnDisable removes. Start requests book-back assets; when they arrive they are
 * cached and passed to the panels that are active, and the tab handlers pass them to other panels
 * as those are shown. The tab handlers also write the chosen tab back into the options.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Net;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.AssetList;
using MIMELIO.Net.Discovery;


namespace MIMELIO.JoinInternetGameScreen
{
    public class ScreenManager: MonoBehaviour
    {
        /// <summary>
        /// One tab: the game type and online sub-type it stands for, the panel it shows and the
        /// toggle that selects it. Setup matches these fields against the saved options.
        /// </summary>
        [System.Serializable]
        public class TabSection
        {
            public GameType           GameType;
            public GameSubType        SubType;
            public GameObject         Section;
            public Toggle             Toggle;
        }

        [System.Serializable]
        public enum GameSubType
        {
            Private = 0,
            Public,
            Steam
        }

        [SerializeField] private TabSection[]       _sections              = null;
        [Space(10)]
        [Header("Private Games")]
        [SerializeField] private PrivateGamePanel   _privateGameSection    = null;
        [Header("Public Games")]
        [SerializeField] private PublicGamesPanel   _publicGamesSection     = null;
        [Header("LAN Games")]
        [SerializeField] private LANGamesPanel      _lanGamesSection        = null;
        [Header("Steam Games")]
        [SerializeField] private SteamGamesPanel    _steamGamesSection      = null;
        [Header("Common Dialogs")]
        [SerializeField] private GameObject         _overlayShade               = null;
        [SerializeField] private GameObject         _networkUnavailableDialog   = null;

        private BookBackAssets  _bookBackAssets;
        /// <summary>
        /// False until the LoadBookBacks callback runs. The tab handlers check it so that no panel
        /// is given _bookBackAssets before it has been set.
        /// </summary>
        private bool            _bookArtInitialized;
        private bool            _isStarted;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            // On the first enable, Setup runs from Start instead, because this OnEnable comes
            // before Start; later enables rerun it here.
            if (_isStarted)
            {
                Setup();
            }

            // The Steam online tab is hidden on every enable, including the first, which comes
            // before Setup runs.
            for (int i = 0; i < _sections.Length; i++)
            {
                TabSection tabSection = _sections[i];
                if (tabSection.GameType == GameType.Online && tabSection.SubType == GameSubType.Steam)
                {
                    tabSection.Toggle.gameObject.SetActive(false);
                }
            }
        }

        private void Setup()
        {
            // These additions are undone in OnDisable. Setup runs once per enable, so the handlers
            // are not added twice.
            InternetDiscovery.Instance.Log += GameLog.NetworkLog;
            LanDiscovery.Instance.Log += GameLog.NetworkLog;

            AppManager.Instance.LanHostSelection = null;

            NetworkGameOptions options = AppManager.Instance.Options.NetworkGameOptions;

            GameType gameType = AppManager.Instance.Options.SetupOptions.GameType;
            // Any saved type other than Lan or Online falls back to Lan.
            if (gameType != GameType.Lan && gameType != GameType.Online)
            {
                gameType = GameType.Lan;
            }
            bool isPrivate = false;

            // Sections of another type are turned off and the Lan section is turned on. For
            // Online, Steam stays hidden, Private shows when PrivateGame is true and Public shows
            // when it is false. For example, Online with PrivateGame true shows Private and hides
            // both Public and Lan.
            for (int i = 0; i < _sections.Length; i++)
            {
                TabSection tabSection = _sections[i];

                if (tabSection.GameType != gameType)
                {
                    tabSection.Toggle.isOn = false;
                    tabSection.Section.SetActive(false);
                }
                else if (tabSection.GameType == GameType.Lan)
                {
                    tabSection.Toggle.isOn = true;
                    tabSection.Section.SetActive(true);
                }
                else if (tabSection.GameType == GameType.Online)
                {
                    switch (tabSection.SubType)
                    {
                        case GameSubType.Steam:
                            tabSection.Toggle.gameObject.SetActive(false);
                            tabSection.Section.SetActive(false);
                            break;
                        
                        case GameSubType.Private:
                            isPrivate = options.PrivateGame;
                            tabSection.Toggle.isOn = isPrivate;
                            tabSection.Section.SetActive(isPrivate);
                            break;

                        case GameSubType.Public:
                            isPrivate = !options.PrivateGame;
                            tabSection.Toggle.isOn = isPrivate;
                            tabSection.Section.SetActive(isPrivate);
                            break;
                    }
                }
            }

            // Without connectivity, the shade and dialog cover the screen. Otherwise both are
            // hidden, in case an earlier enable showed them.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("Network is not reachable.");
                _overlayShade.SetActive(true);
                _networkUnavailableDialog.SetActive(true);
            }
            else
            {
                _overlayShade.SetActive(false);
                _networkUnavailableDialog.SetActive(false);
            }
            // This is removed in OnDisable, so the handler runs only while this screen is enabled.
            AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
        }

        private void Start()
        {
            // Cleared before the request so that tab handlers do not pass assets on until the
            // callback has run.
            _bookArtInitialized = false;
            AssetBundleWrangler.Instance.LoadBookBacks(InitializeBookBacks);

            _isStarted = true;
            Setup();
        }

        private void OnDisable()
        {
            LanDiscovery.Instance.Log -= GameLog.NetworkLog;
            InternetDiscovery.Instance.Log -= GameLog.NetworkLog;
            AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
        }

        private void OnDestroy()
        {
            // Releases the assets requested in Start.
            AssetBundleWrangler.Instance.UnloadBookBacks();
        }

        /// <summary>
        /// Only panels active in the hierarchy get the assets now; inactive ones get them from
        /// their tab handler when they are turned on. The Steam panel is never given them.
        /// </summary>
        private void InitializeBookBacks(BookBackAssets assetList)
        {
            _bookBackAssets = assetList;
            _bookArtInitialized = true;

            if (_privateGameSection.gameObject.activeInHierarchy)
            {
                _privateGameSection.InitializeBookBacks(assetList);
            }
            if (_publicGamesSection.gameObject.activeInHierarchy)
            {
                _publicGamesSection.InitializeBookBacks(assetList);
            }
            if (_lanGamesSection.gameObject.activeInHierarchy)
            {
                Debug.Log("Initialize LAN book backs.");
                _lanGamesSection.InitializeBookBacks(assetList);
            }
        }

        private void BackButtonHandler()
        {
            OnBackButton();
        }

        /// <summary>
        /// Every active panel gets its own back call first, and the public panel stops discovery
        /// there. The screen then fades to the start menu.
        /// </summary>
        public void OnBackButton()
        {
            if (_privateGameSection.gameObject.activeInHierarchy)
            {
                _privateGameSection.OnBackButton();
            }
            if (_publicGamesSection.gameObject.activeInHierarchy)
            {
                _publicGamesSection.OnBackButton();
            }
            if (_lanGamesSection.gameObject.activeInHierarchy)
            {
                _lanGamesSection.OnBackButton();
            }
            if (_steamGamesSection.gameObject.activeInHierarchy)
            {
                _steamGamesSection.OnBackButton();
            }

            ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
        }

        /// <summary>
        /// The private section is hidden explicitly. The public section is activated before
        /// InitializeBookBacks, so its OnEnable reset runs first and the book art call comes after
        /// it.
        /// </summary>
        public void OnTabPublicServers(bool isOn)
        {
            if (_privateGameSection.gameObject.activeInHierarchy)
            {
                _privateGameSection.gameObject.SetActive(false);
            }

            _publicGamesSection.gameObject.SetActive(isOn);

            if (isOn)
            {
                // Online with PrivateGame false is what Setup later reads to reopen this tab.
                AppManager.Instance.Options.SetupOptions.GameType = GameType.Online;
                AppManager.Instance.Options.NetworkGameOptions.PrivateGame = false;

                if (_bookArtInitialized)
                {
                    _publicGamesSection.InitializeBookBacks(_bookBackAssets);
                }
            }
        }

        public void OnTabPrivateServers(bool isOn)
        {
            _privateGameSection.gameObject.SetActive(isOn);
            
            if (isOn )
            {
                AppManager.Instance.Options.SetupOptions.GameType = GameType.Online;
                // Online with PrivateGame true makes Setup reopen the private tab.
                AppManager.Instance.Options.NetworkGameOptions.PrivateGame = true;

                if (_bookArtInitialized)
                {
                    _privateGameSection.InitializeBookBacks(_bookBackAssets);
                }
            }
        }

        public void OnTabLANServers(bool isOn)
        {
            _lanGamesSection.gameObject.SetActive(isOn);

            if (isOn)
            {
                AppManager.Instance.Options.SetupOptions.GameType = GameType.Lan;
                // The LAN tab also sets PrivateGame true, but Setup ignores PrivateGame for Lan.
                AppManager.Instance.Options.NetworkGameOptions.PrivateGame = true;

                if (_bookArtInitialized)
                {
                    Debug.Log("Initialize LAN book backs.");
                    _lanGamesSection.InitializeBookBacks(_bookBackAssets);
                }
            }
        }

        public void OnTabSteam(bool isOn)
        {
        }

        public void OnTabDirectConnect(bool isOn)
        {
            if (isOn)
            {
                AppManager.Instance.LanHostSelection = null;
                // The selected host is cleared first, so no host picked from a list is carried
                // over to the direct-join screen.
                ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinDirectGame);
            }
        }
    }
}
