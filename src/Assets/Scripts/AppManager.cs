/*
 * Holds app-wide state as a scene singleton: saved options, UI prefabs and portraits, networking
 * components, the current Session and a stack of back-button handlers. Awake sets file paths,
 * reads or creates the options file, initializes localization from those options and gives enabled
 * character decks their portraits. Start then runs FinishSetup once to compute character
 * permissions and push audio settings to AudioManager. Resuming a game goes through a coroutine
 * that replaces any running session before loading saved state and fading to the play screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

using MIMELIO.Net;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Expansions;
using MIMELIO.Serialization;

namespace MIMELIO.Core
{
	public class AppManager : MonoBehaviour
	{
		public static AppManager Instance { get; private set; }
		[SerializeField]
		private string			_cardNameReportTemplate = "<b><color=#B61D22FF>{0}</color></b>";
		[SerializeField]
		private string			_hitsReportTemplate     = "<nobr>{0} <sprite name=\"Hits\"></nobr>";
		/// <summary>
		/// The templates use different placeholder indices ({0}, {3}, {2}), so each picks its own
		/// value from the arguments a caller passes to a format call.
		/// </summary>
		[SerializeField]
		private string			_cluesReportTemplate    = "<nobr>{3} <sprite name=\"Clues\"></nobr>";
		[SerializeField]
		private string			_fateReportTemplate     = "<nobr>{2} <sprite name=\"FP\"></nobr>";

		[SerializeField]
		private Sprite[]		_characterPortraits;
		[SerializeField]
		private Sprite[]		_circleCharacterPortraits;
		[SerializeField]
		private VariantPortraitSet[]	_variantPortraits;
		[SerializeField]
		private Sprite			_randomCharacterPortrait;
		[SerializeField]
		private Sprite			_lockCharacterPortrait;
		[SerializeField]
		private Sprite			_emptyCharacterPortrait;
		[SerializeField]
		private LanClient		_lanClient;
		[SerializeField]
		private InetClient		_inetClient;
		[SerializeField]
		private LanServer		_lanServer;

		[SerializeField]
		private LocalizationManager	_localizationManager;

		[SerializeField]
		private MIMELIO.UI.Cursor[]	_cursors;

		public CardBackView[]			CardBackPrefabs;
		public StuntCardView			StuntCardPrefab;
		public TalentCardView			TalentCardPrefab;
		public ActionCardView[]			ActionCardPrefabs;
		public ShowdownCardView			ShowdownCardPrefab;
		public TargetCardView[]			TargetCardPrefabs;


		public VariantPortraitSet[] VariantPortraits {
			get { return _variantPortraits; }
		}	

		public TalentCardView			MiniTalentCardPrefab;
		public StuntCardView			MiniStuntCardPrefab;
		public ActionCardView[]			MiniActionCardPrefabs;
		public TargetCardView[]			MiniTargetCardPrefabs;

		public Sprite RandomCharacterPortrait {
			get { return _randomCharacterPortrait; }
		}
		public Sprite LockCharacterPortrait {
			get { return _lockCharacterPortrait; }
		}
		public Sprite EmptyCharacterPortrait {
			get { return _emptyCharacterPortrait; }
		}

		public LanClient LanClient {
			get { return _lanClient; }
		}

		public InetClient InetClient {
			get { return _inetClient; }
		}

		[SerializeField]
		private OptionsOverlay	_optionsOverlayPrefab;
		private OptionsOverlay	_optionsOverlayInstance;

		public string CardNameReportTemplate {
			get { return _cardNameReportTemplate; }
		}
		public string HitsReportTemplate {
			get  { return _hitsReportTemplate; }
		}
		public string CluesReportTemplate {
			get  { return _cluesReportTemplate; }
		}
		public string FateReportTemplate {
			get  { return _fateReportTemplate; }
		}
		public OptionsOverlay OptionsOverlay {
			get {
				// Instantiated on first access and reused afterwards.
				if (_optionsOverlayInstance == null) {
					_optionsOverlayInstance = Instantiate(_optionsOverlayPrefab);
				}
				return _optionsOverlayInstance;
			}
		}

		private Options 		_options = new Options();
		public Options Options {
			get  { return _options; }
		}


		/// <summary>
		/// Sized from StaticData here and sized again in PrepareLocalCharacterPermissions.
		/// </summary>
		public bool[] _localCharacterPermissions = new bool[StaticData.CharacterDecks.Length];
		public bool[] LocalCharacterPermissions {
			get {
				// Recompute permissions based upon current owned items each time the list is accessed
				for (int i=0; i<StaticData.CharacterDecks.Length; i++) {
					var deck = StaticData.CharacterDecks[i];

					// A null deck makes enabled false, and && then skips IsAuthorized, so
					// deck.Products is never read for it.
					var enabled = (deck != null && deck.Enabled);

					enabled = enabled && IsAuthorized(deck.Products);

					_localCharacterPermissions[i] = enabled;
				}
				// The same array is refilled in place, so references obtained earlier see the new
				// values.
				return _localCharacterPermissions;
			}
		}


		private Session			_session;

		private string			_optionsPath;
		private string			_savePath;
		private string			_tutShowdownSavePath;

		private bool			_setupFinished;
	
		public GameHostInformation LanHostSelection;

		public float AnimationScale {
			// Tutorials always run at normal speed regardless of the user's setting.
			get { return (TutorialScreen.TutorialManager.Exists ? 1f : _options.AnimationScale); }
		}


		/// <summary>
		/// Index 0 is the most recently added handler.
		/// </summary>
		private List<System.Action> _backButtonHandlerStack = new List<System.Action>();

		private void
		Awake() 
		{
			Debug.Log("AppManager.Awake");

			Instance = this;
			_cursors[0].Activate();

			_optionsPath = Application.persistentDataPath + "/options.json";
			_savePath = Application.persistentDataPath + "/game.json";
			_tutShowdownSavePath = "Games/tutshowdown";
			LoadOptions();
			LoadStrings();
			AssignPortraits();
		}

		public void Start()
		{
			FinishSetup();
		}

		public void FinishSetup()
		{
			// Calls after the first, from Start or elsewhere, do nothing.
			if (_setupFinished) {
				return;
			}

			PrepareLocalCharacterPermissions();
			SetupAudio();
			_setupFinished = true;
		}

		public void SaveOptions() 
		{
			// Write failures are logged and swallowed; the in-memory options stay as they are.
			try {
				File.WriteAllText(_optionsPath, JsonUtility.ToJson(_options));
			} catch (System.Exception) {
				Debug.LogError("Failed to save options file");
			}
		}

		public bool IsAuthorized(Product.Id[] productList)
		{
			bool authorized = false;

			// Returns true if any listed product is Product.Id.MIMELIO or owned through
			// PurchaseManager; an empty list returns false.
			for (int i=0; i < productList.Length; i++) {
				authorized |= (productList[i] == Product.Id.MIMELIO);   // The default deck we give to everyone is the DFC
				authorized |= PurchaseManager.Instance.OwnsProduct(productList[i]);
			}

			return authorized;
		}

		private void LoadOptions() 
		{
			string data = null;
			try {
				data = File.ReadAllText(_optionsPath);
			} catch (System.Exception) {
				// FALLTHROUGH only caring if data is non null
			}

			// A missing or unreadable file causes the current defaults to be written out.
			// Otherwise FromJsonOverwrite replaces only the fields present in the JSON, so fields
			// missing from the file keep their defaults.
			if (data == null) {
				// Attempt to write the default options file
				try {
					File.WriteAllText(_optionsPath, JsonUtility.ToJson(_options));
				} catch (System.Exception) {
					Debug.LogError("Failed to create options file");
				}
			} else {
				JsonUtility.FromJsonOverwrite(data, _options);
			}
		}

		private void
		LoadStrings()
		{
			_localizationManager.Initialize(_options);
		}

		private void PrepareLocalCharacterPermissions() 
		{
			var decks = StaticData.CharacterDecks;
			_localCharacterPermissions = new bool[decks.Length];
			for (int i=0; i < decks.Length; i++) {
				if (decks[i] == null || !decks[i].Enabled) {
					// disabled by us
					_localCharacterPermissions[i] = false;
					continue;
				}

				// enabled if we've purchased the item at any point in the past
				_localCharacterPermissions[i] = IsAuthorized(decks[i].Products);
			}
		}

		public Session CreateSession()
		{
			_session = new Session();
			return _session;
		}

		public void DestroySession()
		{
			// Precondition: a session must exist.
			_session.Cleanup();
			_session = null;
		}

		public bool SaveExists { get { return GameSerializer.CheckFile(_savePath); } }

		public void SaveGame()
		{
			// Serializer exceptions are logged with details and not rethrown, so callers get no
			// failure signal.
			try {
				GameSerializer.WriteFile(_savePath);
			} catch (System.Exception e) {
				Debug.LogError("Failed to save game: " + e);
			}
		}

		public void
		LoadGame()
		{
			try {
				GameSerializer.ReadFile(_savePath);
			} catch (System.Exception e) {
				Debug.LogError("Failed to load game: " + e);
			}
		}

		public void DeleteGame()
		{
			// With no save, DeleteFile is not called.
			if (!SaveExists) {
				return;
			}

			try {
				GameSerializer.DeleteFile(_savePath);
			} catch (System.Exception e) {
				Debug.LogError("Failed to delete game save: " + e);
			}
		}

		private void LoadTutorialShowdown()
		{
			try {
				GameSerializer.ReadResource(_tutShowdownSavePath);
			} catch(System.Exception e) {
				Debug.LogError("Failed to load showdown save game: " + e);
			}
		}

		private IEnumerator RunResumeGame(GameToLoad game) {
			// need to fade and then start up!
			if (ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play) {
				// A running game is unloaded, and its session is destroyed only after the screen
				// transition completes.
				ScreenWrangler.Instance.UnloadScreen();
				yield return new ScreenWrangler.Transitioning();
				DestroySession();
			}

			CreateSession();

			// Fresh state is set up before loading so that save or tutorial data is applied on top
			// of it; any other GameToLoad value starts from that fresh state.
			_session.InitializeGameState();

			switch (game) {
			case GameToLoad.Resume:
				LoadGame();
				break;
			case GameToLoad.TutShowdown:
				LoadTutorialShowdown();
				break;
			default:
				// do nothing
				break;
			}

			_session.ResumeInitialize();
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
		}

		public void
		ResumeGame(GameToLoad game)
		{
			StartCoroutine( RunResumeGame(game) );
		}

		void
		Update()
		{
			// Only the newest handler runs, and it stays on the stack until removed through
			// RemoveBackButtonHandler.
			if (UnityEngine.Input.GetKeyUp(KeyCode.Escape) && _backButtonHandlerStack.Count > 0) {
				var handler = _backButtonHandlerStack[0];
				handler();
			}
		}

		private void
		AssignPortraits()
		{
			var decks = StaticData.CharacterDecks;
			for (int i=0; i<decks.Length; i++) {
				// Deck i takes the circle portrait at index i, so _circleCharacterPortraits needs
				// an entry at the index of each enabled deck.
				if (decks[i] == null || !decks[i].Enabled) {
					continue;
				}

				// Only pick the dflt portrait
				decks[i].Portrait = _circleCharacterPortraits[i];
			}
		}

		private void
		SetupAudio()
		{
			// Mute is the inverse of SoundOn; volumes are copied as stored in the options.
			AudioManager.Instance.Mute = !_options.SoundOn;
			AudioManager.Instance.MasterVolume = _options.MasterVolume;
			AudioManager.Instance.SfxVolume = _options.EffectVolume;
			AudioManager.Instance.MusicVolume = _options.MusicVolume;
			AudioManager.Instance.AmbienceVolume = _options.AmbienceVolume;
		}

		public void
		AddBackButtonHandler(System.Action handler)
		{
			// WARNING if you want to have back-button functionality you MUST also register
			// a Screen Wrangler event that removes the back button handler when it's no longer
			// your responsibility.
			// See AppManager.RemoveBackButtonHandler
			_backButtonHandlerStack.Insert(0, handler);
		}

		public void
		RemoveBackButtonHandler(System.Action handler)
		{
			if (_backButtonHandlerStack.Count > 0) {
				// The newest handler is checked first; otherwise older entries are scanned from
				// index 1 and matching ones are removed.
				if (_backButtonHandlerStack[0] == handler) {
					_backButtonHandlerStack.RemoveAt(0);
				} else {
					// WHOA if we end up with lots of entries and this is a problem, makes sense to convert to a hash set
					for (int i=1; i<_backButtonHandlerStack.Count; i++) {
						if (_backButtonHandlerStack[i] == handler) {
							_backButtonHandlerStack.RemoveAt(i);
						}
					}
				}
			}
		}

		public Sprite
		GetSquarePortrait(CharacterId characterId, List<int> variants = null)
		{
			// Undefined and Random have fixed sprites and never reach the per-character arrays.
			if (characterId == CharacterId.Undefined) {
				return _emptyCharacterPortrait;
			} else if (characterId == CharacterId.Random) {
				return _randomCharacterPortrait;
			}

			// Variants are tried in list order and the first with a square portrait wins. With no
			// list, an empty list or no match, the default portrait at the character's index is
			// returned.
			if (variants != null && variants.Count > 0) {
				var v = _variantPortraits[(int)characterId];
				for (int i=0; i<variants.Count; i++) {
					if (v.VariantPortraits[variants[i]].SquarePortrait != null) {
						return v.VariantPortraits[variants[i]].SquarePortrait;
					}
				}
			}

			return _characterPortraits[(int) characterId];
		}

		public Sprite
		GetCirclePortrait(CharacterId characterId, List<int> variants = null)
		{
			if (characterId == CharacterId.Undefined) {
				return _emptyCharacterPortrait;
			} else if (characterId == CharacterId.Random) {
				return _randomCharacterPortrait;
			}

			// Variants are tested on SquarePortrait as in GetSquarePortrait, and the first match
			// returns its CirclePortrait.
			if (variants != null && variants.Count > 0) {
				var v = _variantPortraits[(int)characterId];
				for (int i=0; i<variants.Count; i++) {
					if (v.VariantPortraits[variants[i]].SquarePortrait != null) {
						return v.VariantPortraits[variants[i]].CirclePortrait;
					}
				}
			}

			return _circleCharacterPortraits[(int) characterId];
		}
	}
}
