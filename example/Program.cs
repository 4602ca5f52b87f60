// The program's start. Unity would wake Bootstrap, load the Core scene with AppManager and the objects it references,
// and run the player loop; this does that part on the Unity stand-in, then starts a solo game as the setup screen does.
using System;
using System.Collections.Generic;
using System.Reflection;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.GameDebug;
using MIMELIO.Net;
using MIMELIO.Net.Discovery;
using MIMELIO.Net.Payload;
using MIMELIO.Net.ServerComm;
using MIMELIO.Sound;
using MIMELIO.TutorialScreen;
using MIMELIO.UI;
using MIMELIO.UI.OptionsSection;
using MIMELIO.View;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MIMELIO.Example
{
	public static class Program
	{
		public static int Main()
		{
			if (!StartCore())
			{
				Console.Error.WriteLine("The start menu was not reached.");
				return 1;
			}
			Console.WriteLine("Start menu reached: " + ScreenWrangler.Instance.ActiveScreen + " (" + LocalizationManager.LocaleDisplayName + ")");

			Session session = StartSoloGame(BookId.StormFront, CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter);
			if (!RunUntilState<MIMELIO.Flow.PlayState.PreGamePlanning>(session))
			{
				return 1;
			}
			// Planning done, the player picks who goes first, as Table.FirstTurnSelected sends it.
			session.Bridge.BroadcastMessage(new FirstTurn(new Turn(0, 0)));
			if (!RunUntilState<MIMELIO.Flow.PlayState.PlayerTurn>(session))
			{
				return 1;
			}
			PrintGameState(session.GameState);
			return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
		}

		// Wakes Bootstrap and runs the player loop until the screen wrangler has loaded the start menu.
		public static bool StartCore()
		{
			SceneManager.BuildScene = (scene, mode) =>
			{
				if (scene.name == GameModule.GetName(GameModule.Id.Core))
				{
					BuildCoreScene();
				}
				else if (scene.name == GameModule.GetName(GameModule.Id.Tutorial))
				{
					BuildTutorialScene();
				}
			};

			new GameObject("Bootstrap").AddComponent<Bootstrap>();
			string startScene = GameScreen.GetName(GameScreen.Id.StartMenu);
			return EngineLoop.RunUntil(() => SceneManager.GetSceneByName(startScene).isLoaded, 600) >= 0;
		}

		// Runs the player loop and the session, as PlayScreenManager.Update does, until the play state waits for the player.
		public static bool RunUntilState<T>(Session session)
		{
			if (EngineLoop.RunUntil(() => { session.Update(); return PlaySequencer.Instance.CurrentState is T; }, 6000) < 0)
			{
				Console.Error.WriteLine(typeof(T).Name + " was not reached; the play state is " + PlaySequencer.Instance.CurrentState);
				return false;
			}
			return true;
		}

		// What the setup screen does when the player starts a solo game.
		public static Session StartSoloGame(BookId book, CharacterId first, CharacterId second)
		{
			SetupOptions setup = AppManager.Instance.Options.SetupOptions;
			setup.GameType = GameType.Solitaire;
			setup.NumberOfPlayers = 1;
			setup.BookId = book;
			setup.Characters = new[] { first, second };

			Session session = AppManager.Instance.CreateSession();
			session.InitializeGameState();
			session.GameState.Seed = 20261210;
			session.InitializeSolitaireHost();
			new ViewSequencer();
			session.StartGame();
			return session;
		}

		private static void PrintGameState(GameState state)
		{
			Console.WriteLine("First turn: " + LocalizationManager.GetString(StringDomain.BookDeck, state.BookDeck.StringKey + "-Title") + ", fate " + state.AvailableFate + ", active character " + state.GetCharacterId(state.ActivePlayerIdx, state.ActiveCharacterIdx));
			for (int row = 0; row < 2; row++)
			{
				var names = new List<string>();
				for (int i = 0; i < 6; i++)
				{
					TargetState target = state.GetTargetState(row, i);
					names.Add(target == null ? "-" : LocalizationManager.GetString(StringDomain.BookDeck, state.BookDeck.StringKey + "-Card-" + target.CardId + "-Title"));
				}
				Console.WriteLine("Row " + row + ": " + string.Join(", ", names));
			}
			foreach (Character character in state.Players[0].Characters)
			{
				var hand = new List<string>();
				foreach (PlayerCardId card in character.Hand)
				{
					hand.Add(LocalizationManager.GetString(StringDomain.CharDeck, StaticData.CharacterDecks[(int)card.DeckId].StringKey + "-Card-" + card.CardId + "-Title"));
				}
				Console.WriteLine(character.Id + " hand: " + string.Join(", ", hand));
			}
		}

		// The Core scene: AppManager with the objects and prefabs its serialized fields reference, the screen wrangler,
		// audio with its track and clip lists, the network and game-service objects, and the event system.
		private static void BuildCoreScene()
		{
			var core = new GameObject("Core");
			core.SetActive(false);

			var localization = new LocalizationManager();
			Set(localization, "_stringDomains", new[] { "UI", "CharDeck", "BookDeck" });
			Set(localization, "_supportedLanguages", new List<SupportedLanguage> { new SupportedLanguage { DisplayName = "English", Locale = "en_US" } });
			Set(localization, "_detectableLanguages", new List<DetectableLanguage> { new DetectableLanguage { Id = SystemLanguage.English, Locale = "en_US" } });

			var app = core.AddComponent<AppManager>();
			Set(app, "_localizationManager", localization);
			Set(app, "_cursors", new[] { new MIMELIO.UI.Cursor() });
			Set(app, "_characterPortraits", Portraits("Portrait"));
			Set(app, "_circleCharacterPortraits", Portraits("CirclePortrait"));
			Set(app, "_randomCharacterPortrait", new Sprite("RandomPortrait"));
			Set(app, "_lockCharacterPortrait", new Sprite("LockPortrait"));
			Set(app, "_emptyCharacterPortrait", new Sprite("EmptyPortrait"));
			Set(app, "_optionsOverlayPrefab", OptionsOverlayPrefab());
			app.CardBackPrefabs = Prefabs<CardBackView>(typeof(DeckType));
			app.ActionCardPrefabs = Prefabs<ActionCardView>(typeof(ActionType), 4);
			app.TargetCardPrefabs = Prefabs<TargetCardView>(typeof(TargetType), (int)TargetType.Count);
			app.MiniActionCardPrefabs = Prefabs<ActionCardView>(typeof(ActionType), 4);
			app.MiniTargetCardPrefabs = Prefabs<TargetCardView>(typeof(TargetType), (int)TargetType.Count);
			app.StuntCardPrefab = Prefab<StuntCardView>("StuntCard");
			app.TalentCardPrefab = Prefab<TalentCardView>("TalentCard");
			app.MiniStuntCardPrefab = Prefab<StuntCardView>("MiniStuntCard");
			app.MiniTalentCardPrefab = Prefab<TalentCardView>("MiniTalentCard");
			app.ShowdownCardPrefab = Prefab<ShowdownCardView>("ShowdownCard");

			core.AddComponent<AudioManager>();
			BuildSoundLibrary(core.AddComponent<SoundLibrary>());
			core.AddComponent<MusicLibrary>().tracks = new[] { new MusicTrackSpec { id = MusicId.MainTheme, audioResource = "Audio/Music/MainTheme" } };
			var ambience = new List<AmbientTrackSpec>();
			foreach (AmbientAudioId id in Enum.GetValues(typeof(AmbientAudioId)))
			{
				ambience.Add(new AmbientTrackSpec { id = id, book = Enum.Parse<BookId>(id.ToString()), audioResource = "Audio/Ambience/" + id });
			}
			core.AddComponent<AmbientAudioLibrary>().tracks = ambience.ToArray();
			core.AddComponent<AssetBundleWrangler>();
			core.AddComponent<ScreenSizeHelper>();

			Set(core.AddComponent<GameServer>(), "gameServerURLRoot", Environment.GetEnvironmentVariable("MIMELIO_GAME_SERVER") ?? "http://127.0.0.1:8470");
			core.AddComponent<AuthenticationManager>();
			core.AddComponent<InternetDiscovery>();
			var lan = core.AddComponent<LanDiscovery>();
			lan.ServerPort = int.Parse(Environment.GetEnvironmentVariable("MIMELIO_LAN_SERVER_PORT") ?? "47800");
			lan.ClientPort = int.Parse(Environment.GetEnvironmentVariable("MIMELIO_LAN_CLIENT_PORT") ?? "47801");
			lan.BroadcastInterval = 1f;
			lan.BroadcastAddress = Environment.GetEnvironmentVariable("MIMELIO_LAN_ADDRESS") ?? "127.0.0.1";
			core.AddComponent<InetDirectServer>();
			core.AddComponent<InetDirectClient>();
			core.AddComponent<BugReporter>();
			core.AddComponent<GooglePlayAchievements>();

			var events = new GameObject("EventSystem");
			events.transform.SetParent(core.transform);
			events.AddComponent<EventSystem>();
			events.AddComponent<PhysicalDragThreshold>();

			var fader = new GameObject("Fader", typeof(RectTransform)).AddComponent<Image>();
			fader.transform.SetParent(core.transform);
			Set(core.AddComponent<ScreenWrangler>(), "_fader", fader);

			core.SetActive(true);
		}

		// The Tutorial module's scene: the TutorialManager with its widgets and the seed that deals the scripted hands.
		private static void BuildTutorialScene()
		{
			var root = new GameObject("Tutorial", typeof(RectTransform));
			root.SetActive(false);
			var tutorial = (TutorialManager)Wire(root, typeof(TutorialManager), 0);
			Set(tutorial, "_seed", 10);
			var positions = new List<RectTransform>();
			foreach (string position in Enum.GetNames(typeof(TutorialMessagePos)))
			{
				positions.Add((RectTransform)Child(root, "MessagePos-" + position).transform);
			}
			Set(tutorial, "_tutorialMessagePositions", positions);
			var messageBox = Get<TutorialMessageBox>(tutorial, "_messageBox");
			messageBox.gameObject.AddComponent<MultiAxisContentSizeFitter>();
			UnityEventTools.AddVoidPersistentListener(Get<Button>(messageBox, "_continueButton").onClick, tutorial.Continue);
			Get<GameObject>(tutorial, "_monkeyMenu").SetActive(false);
			Get<CanvasGroup>(tutorial, "_overlayLayer").gameObject.SetActive(false);
			root.SetActive(true);
		}

		// Each UI sound, effect and fanfare gets its blank placeholder clip from src/Resources/Audio/Sounds.
		private static void BuildSoundLibrary(SoundLibrary library)
		{
			foreach (UiSound id in Enum.GetValues(typeof(UiSound)))
			{
				library.UiSoundClips.Add(new UiSoundClip { SoundId = id, Clip = Resources.Load<AudioClip>("Audio/Sounds/" + id) });
			}
			foreach (FxSound id in Enum.GetValues(typeof(FxSound)))
			{
				library.FxSoundClips.Add(new FxSoundClip { SoundId = id, Clip = Resources.Load<AudioClip>("Audio/Sounds/" + id) });
			}
			foreach (Fanfare id in Enum.GetValues(typeof(Fanfare)))
			{
				library.FanfareClips.Add(new FanfareClip { SoundId = id, Clip = Resources.Load<AudioClip>("Audio/Sounds/" + id) });
			}
		}

		// The options overlay prefab, saved inactive: its six sections, each with its tab toggle (one toggle group) and content,
		// as the overlay indexes them; the Game Services section holds the Google Play sign-in and achievements buttons.
		private static OptionsOverlay OptionsOverlayPrefab()
		{
			OptionsOverlay overlay = Prefab<OptionsOverlay>("OptionsOverlay");
			var tabs = overlay.gameObject.AddComponent<ToggleGroup>();
			Type[] contents = { typeof(OptionsSectionGraphics), typeof(OptionsSectionSound), typeof(OptionsSectionNetwork), typeof(OptionsSectionOther), typeof(OptionsSectionGameServices), typeof(OptionsSectionGameLog) };
			var sections = new OptionsOverlay.SectionDef[contents.Length];
			for (int i = 0; i < contents.Length; i++)
			{
				sections[i] = new OptionsOverlay.SectionDef { SectionId = (OptionsOverlay.OptionsSection)i, SectionContent = (IOptionsSection)Wire(Child(overlay.gameObject, contents[i].Name), contents[i], 1), Toggle = Child(overlay.gameObject, contents[i].Name + "Toggle").AddComponent<Toggle>(), Active = true };
				sections[i].Toggle.group = tabs;
				UnityEventTools.AddIntPersistentListener(sections[i].Toggle.onValueChanged, overlay.OnSectionToggle, i);
			}
			Set(overlay, "_sections", sections);

			var gameServices = (OptionsSectionGameServices)sections[(int)OptionsOverlay.OptionsSection.GameServices].SectionContent;
			var googlePlay = (OptionsGooglePlay)Wire(Get<RectTransform>(gameServices, "_googlePlayLayout").gameObject, typeof(OptionsGooglePlay), 1);
			UnityEventTools.AddVoidPersistentListener(Child(googlePlay.gameObject, "SignInOutButton").AddComponent<Button>().onClick, googlePlay.OnSignInOut);
			UnityEventTools.AddVoidPersistentListener(Get<Button>(googlePlay, "_googleAchievementsButton").onClick, gameServices.OnViewAchievements);
			var servicesToggle = (GameServicesToggle)Wire(sections[(int)OptionsOverlay.OptionsSection.GameServices].Toggle.gameObject, typeof(GameServicesToggle), 1);
			Set(servicesToggle, "_googlePlayGamesIcon", new Sprite("GooglePlayGamesIcon"));
			overlay.gameObject.SetActive(false);
			return overlay;
		}

		// One prefab per value of the enum that indexes the array (the first count values where given).
		private static T[] Prefabs<T>(Type index, int count = -1) where T : Component
		{
			string[] names = Enum.GetNames(index);
			var prefabs = new T[count < 0 ? names.Length : count];
			for (int i = 0; i < prefabs.Length; i++)
			{
				prefabs[i] = Prefab<T>(typeof(T).Name + "-" + names[i]);
			}
			return prefabs;
		}

		// A prefab asset as the editor saves it: its component, a card's CardInteractions, every reference wired.
		private static T Prefab<T>(string name) where T : Component
		{
			GameObject go = EngineLoop.MarkAsPrefab(new GameObject(name, typeof(RectTransform)));
			T component = (T)Wire(go, typeof(T), 0);
			if (component is CardView)
			{
				Wire(go, typeof(CardInteractions), 0);
			}
			return component;
		}

		// Adds the component and gives each serialized object reference it leaves empty a child holding that widget,
		// as a scene or prefab file wires them; a few levels deep, arrays and lists left as the file's empty ones.
		private static Component Wire(GameObject go, Type type, int depth)
		{
			Component component = go.GetComponent(type) ?? go.AddComponent(type);
			for (Type t = type; depth < 3 && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(component) as UnityEngine.Object)
					{
						continue;
					}
					if (f.FieldType == typeof(GameObject))
					{
						f.SetValue(component, Child(go, f.Name));
					}
					else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					{
						GameObject child = Child(go, f.Name);
						f.SetValue(component, f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform) ? child.transform : Wire(child, f.FieldType, depth + 1));
					}
				}
			}
			return component;
		}

		private static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name, typeof(RectTransform));
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static Sprite[] Portraits(string kind)
		{
			var sprites = new Sprite[StaticData.CharacterDecks.Length];
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i] = new Sprite(kind + i);
			}
			return sprites;
		}

		// Sets a serialized field as the scene file would (the tests and the network guest build their scenes with these too).
		public static void Set(object target, string field, object value)
		{
			Field(target, field).SetValue(target, value);
		}

		public static T Get<T>(object target, string field)
		{
			return (T)Field(target, field).GetValue(target);
		}

		public static FieldInfo Field(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					return f;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
