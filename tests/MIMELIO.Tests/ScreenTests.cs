/*
 * Walks each way out of the start menu: a table of menu handlers paired with their target screens,
 * the join screen's direct-connect tab, the options overlay and the tutorial. It then covers a
 * solo game saved on pause and resumed with Continue, and a scripted solo win that reaches the
 * Victory screen. StartMenu registers the start menu's scene builder again whenever
 * SceneManager.BuildScene has changed, and it clears _menu before each fade so its wait sees the
 * new manager. _menu and _continue are written only by that builder, so tests read them after
 * calling StartMenu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using MIMELIO.TutorialScreen;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MIMELIO.Example.Program;

namespace MIMELIO.Tests
{
	// The ways in from the start menu: its buttons, Continue with a saved solo game, and a won game's Victory screen.
	public class ScreenTests : GameTestBase
	{
		/// <summary>
		/// The start menu's scene builder sets this on each build, and StartMenu clears it to
		/// detect a new build.
		/// </summary>
		private StartMenuScreen.ScreenManager _menu;
		private Button _continue;
		/// <summary>
		/// Holds the SceneManager.BuildScene value the start-menu builder was last registered
		/// under. A different value, as after the reset in the save test, makes StartMenu register
		/// the builder again.
		/// </summary>
		private Action<Scene, LoadSceneMode> _built;

		public ScreenTests()
		{
			Assert.True(Program.StartCore());
		}

		[Fact]
		public void TheStartMenusButtonsReachEachScreenAndTheDirectConnectTabTheOptionsOverlayAndTheTutorial()
		{
			// Each pair is a start-menu handler and the screen it must lead to.
			var buttons = new (Action<StartMenuScreen.ScreenManager>, GameScreen.Id)[]
			{
				(m => m.OnNewGame(), GameScreen.Id.SetupGame), (m => m.OnCardBrowser(), GameScreen.Id.CardBrowser),
				(m => m.OnManual(), GameScreen.Id.Manual), (m => m.OnCredits(), GameScreen.Id.Credits), (m => m.OnShop(), GameScreen.Id.Shop),
				(m => m.OnJoinGame(), GameScreen.Id.JoinInternetGame),
			};
			JoinInternetGameScreen.ScreenManager join = null;
			// The join screen's four panels start inactive and its section list is empty; join is
			// kept for the tab call further down.
			OnSceneLoad(GameScreen.Id.JoinInternetGame, root =>
			{
				join = root.AddComponent<JoinInternetGameScreen.ScreenManager>();
				Set(join, "_sections", new JoinInternetGameScreen.ScreenManager.TabSection[0]);
				Widget<JoinInternetGameScreen.PrivateGamePanel>(join, "_privateGameSection").gameObject.SetActive(false);
				Widget<JoinInternetGameScreen.PublicGamesPanel>(join, "_publicGamesSection").gameObject.SetActive(false);
				Widget<JoinInternetGameScreen.LANGamesPanel>(join, "_lanGamesSection").gameObject.SetActive(false);
				Widget<JoinInternetGameScreen.SteamGamesPanel>(join, "_steamGamesSection").gameObject.SetActive(false);
				Set(join, "_overlayShade", Widget<RectTransform>(join, null).gameObject);
				Set(join, "_networkUnavailableDialog", Widget<RectTransform>(join, null).gameObject);
			});
			foreach ((Action<StartMenuScreen.ScreenManager> press, GameScreen.Id screen) in buttons)
			{
				// StartMenu fades back to a freshly built menu, so each press starts from the menu
				// and not from the previous screen.
				press(StartMenu());
				Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == screen && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			}
			// A guest who types the host's address takes the direct-connect tab.
			join.OnTabDirectConnect(true);
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.JoinDirectGame && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);

			// Opened from the start menu, the overlay shows the Network tab and hides the GameLog
			// tab.
			StartMenu().OnOptions();
			OptionsOverlay.SectionDef[] sections = Get<OptionsOverlay.SectionDef[]>(AppManager.Instance.OptionsOverlay, "_sections");
			Assert.True(AppManager.Instance.OptionsOverlay.gameObject.activeSelf);
			Assert.True(sections[(int)OptionsOverlay.OptionsSection.Network].Toggle.gameObject.activeSelf);
			Assert.False(sections[(int)OptionsOverlay.OptionsSection.GameLog].Toggle.gameObject.activeSelf);
			// The Sound tab shows its section in place of Graphics; the Game Services tab the Google Play sign-in.
			sections[(int)OptionsOverlay.OptionsSection.Sound].Toggle.isOn = true;
			Assert.True(sections[(int)OptionsOverlay.OptionsSection.Sound].SectionContent.gameObject.activeSelf);
			Assert.False(sections[(int)OptionsOverlay.OptionsSection.Graphics].SectionContent.gameObject.activeSelf);
			sections[(int)OptionsOverlay.OptionsSection.GameServices].Toggle.isOn = true;
			var googlePlay = sections[(int)OptionsOverlay.OptionsSection.GameServices].SectionContent.GetComponentInChildren<UI.OptionsSection.OptionsGooglePlay>();
			Assert.Equal("Opt-Button-GooglePlay-SignIn", Get<string>(Get<LocalizedText>(googlePlay, "_googleSignInOutButtonLabel"), "_key"));
			// The menu music must be playing, meaning some AudioSource is playing the clip named
			// MainTheme.
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "MainTheme");
			Assert.Empty(EngineLoop.Exceptions);

			// The tutorial shows its first step's message, and its Continue button moves to the next; the Play scene's options
			// button is its Options-Overlay element (the table is not built here).
			OnSceneLoad(GameScreen.Id.Play, root => Set(Widget<RectTransform>(root.AddComponent<PlayScreenManager>(), "_optionsButton").gameObject.AddComponent<TutorialElement>(), "_key", "Options-Overlay"));
			// OnTutorial goes through the menu built by the StartMenu call just above.
			_menu.OnTutorial();
			Assert.True(EngineLoop.RunUntil(() => TutorialManager.Exists && ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play, 600) >= 0);
			Assert.True(Session.Instance.GameState.IsTutorial);
			var messageBox = Get<TutorialMessageBox>(TutorialManager.Instance, "_messageBox");
			TMPro.TextMeshProUGUI message = Get<TMPro.TextMeshProUGUI>(messageBox, "_textArea");
			Assert.True(EngineLoop.RunUntil(() => messageBox.gameObject.activeSelf && message.text == "Welcome to the tutorial! Harry, Murphy and Michael face the case of Storm Front.", 600) >= 0);
			Get<Button>(messageBox, "_continueButton").OnPointerClick(null);
			Assert.True(EngineLoop.RunUntil(() => message.text == "Let's take a quick tour of the table.", 600) >= 0);
			// The second message is step 1, so TutorialStep counts from zero.
			Assert.Equal(1, TutorialManager.Instance.TutorialStep);
		}

		[Fact]
		public void ASoloGameThePlayScreenSavesIsOfferedAtTheNextStartAndResumedByContinue()
		{
			StartMenu();
			// Before any game is saved, the Continue button stays hidden.
			Assert.False(_continue.gameObject.activeSelf);
			OnSceneLoad(GameScreen.Id.Play, root => Widget<RectTransform>(root.AddComponent<PlayScreenManager>(), "_optionsButton"));
			// What the setup screen's Start does for a solo game.
			SoloSetup();
			// CreateSession, InitializeGameState and InitializeSolitaireHost run in that order
			// before the fade, so the play screen finds a prepared solo session.
			AppManager.Instance.CreateSession().InitializeGameState();
			Session.Instance.InitializeSolitaireHost();
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
			Assert.True(EngineLoop.RunUntil(() => PlaySequencer.Instance?.CurrentState is PreGamePlanning, 600) >= 0);
			// Turn(0, 1) gives the first turn to character index 1, which the resumed game must
			// still show as ActiveCharacterIdx.
			Session.Instance.Bridge.BroadcastMessage(new FirstTurn(new Turn(0, 1)));
			Assert.True(EngineLoop.RunUntil(() => PlaySequencer.Instance.CurrentState is PlayerTurn, 600) >= 0);
			// The table taken here is compared with the resumed game's table after the restart.
			Dictionary<string, int> table = Table(Session.Instance.GameState);

			// The player leaves the app: the play screen saves the game (its table's view states are not built here).
			EngineLoop.SendToAll("OnApplicationPause");
			// The engine loop and program are reset and the core started again, as at the next
			// launch, so only the save carries the game across.
			EngineLoop.Reset();
			FreshProgram();
			Assert.True(Program.StartCore());
			OnSceneLoad(GameScreen.Id.Play, root => Widget<RectTransform>(root.AddComponent<PlayScreenManager>(), "_optionsButton"));
			StartMenu();
			// The saved game makes Continue visible on the new start menu.
			Assert.True(_continue.gameObject.activeSelf);
			_menu.OnContinue();
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play && PlaySequencer.Instance.CurrentState is PlayerTurn, 600) >= 0);
			Assert.Equal(table, Table(Session.Instance.GameState));
			Assert.Equal(1, Session.Instance.GameState.ActiveCharacterIdx);
			// The in-game Options button opens the overlay at the first press.
			PlayScreenManager.Instance.OnOptionsButton();
			Assert.True(AppManager.Instance.OptionsOverlay.gameObject.activeSelf);
		}

		[Fact]
		public void ASoloGameWonReachesTheVictoryScreenWhichCountsTheWinAndDeletesTheSave()
		{
			// Seed 2 deals a game that Michael, first, and his team win: the table's payloads to a three-roll showdown.
			SoloSetup();
			Session session = AppManager.Instance.CreateSession();
			session.InitializeGameState();
			// The seed is set after InitializeGameState and before InitializeSolitaireHost and
			// StartGame.
			session.GameState.Seed = 2;
			session.InitializeSolitaireHost();
			// A ViewSequencer is made so that view transitions are queued; the victory transition
			// is later taken from its queue.
			new ViewSequencer();
			session.StartGame();
			Assert.True(Program.RunUntilState<PreGamePlanning>(session));
			session.Bridge.BroadcastMessage(new FirstTurn(new Turn(0, 2)));
			Assert.True(Program.RunUntilState<PlayerTurn>(session));
			// The game is saved at the first turn so the test can show that the victory deletes
			// the save.
			AppManager.Instance.SaveGame();
			Assert.True(AppManager.Instance.SaveExists);
			// Each move is a letter code followed by integers: P locks and then plays a hand card,
			// D discards, B selects characters, W plays WizardPi, S starts the showdown, R rolls.
			// For example, P 1 6 10 sends LockHandCard((CharacterId)1, 6) and then
			// PlayHandCard((CharacterId)1, 6, 10).
			foreach (string[] m in ("D 2 1, P 1 6 10, P 0 5 3, P 2 9 1, P 2 8 0, B 0, D 1 0, P 0 0 7, D 2 2, P 1 3 3, D 0 6, W, P 2 3 4, D 1 4, P 0 3 4, "
				+ "D 2 0, D 1 5, S, R 4 2, R 5 2, R 2 2").Split(", ").Select(move => move.Split(' ')))
			{
				// The tokens after the code are parsed as ints; codes with no numbers, such as W
				// and S, give an empty array.
				int[] n = m.Skip(1).Select(int.Parse).ToArray();
				switch (m[0])
				{
					case "P": Send(session, new LockHandCard((CharacterId)n[0], n[1])); Send(session, new PlayHandCard((CharacterId)n[0], n[1], n[2])); break;
					case "D": Send(session, new DiscardHandCard((CharacterId)n[0], n[1])); break;
					// B sends a list holding a single Turn for player 0 with the given index.
					case "B": Send(session, new CharactersSelected(new List<Turn> { new Turn(0, n[0]) })); break;
					case "W": Send(session, new WizardPiPlayed()); break;
					case "S": Send(session, new StartShowdown()); break;
					case "R": Send(session, new ShowdownRoll(n[0], n[1])); break;
				}
			}
			VictoryScreen.ScreenManager victory = null;
			OnSceneLoad(GameScreen.Id.Victory, root => victory = root.AddComponent<VictoryScreen.ScreenManager>());

			// The table's view states before it are not run here: the victory's own transition is.
			ViewSequencer.Instance.CurrentQueue.OfType<Flow.ViewState.TransitionToVictoryScreen>().Single().Start();
			Assert.True(EngineLoop.RunUntil(() => victory != null && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			// The achievement file is read from disk, so the win must already have been written
			// out.
			var wins = JsonUtility.FromJson<Achievements.AchievementState>(File.ReadAllText(Path.Combine(_dataPath, "ach.json")));
			Assert.Equal(1, wins.Bk[(int)BookId.StormFront]);
			// Each of the three characters has one win counted.
			Assert.Equal(new[] { 1, 1, 1 }, new[] { CharacterId.HarryDresden, CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter }.Select(c => wins.Ch[(int)c]));
			Assert.False(AppManager.Instance.SaveExists);

			victory.OnMenu();
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.StartMenu, 600) >= 0);
			Assert.Empty(EngineLoop.Exceptions);
		}

		// The setup screen's choices for a solo game: Storm Front, Harry with Murphy and Michael.
		private static void SoloSetup()
		{
			SetupOptions setup = AppManager.Instance.Options.SetupOptions;
			setup.GameType = GameType.Solitaire;
			setup.BookId = BookId.StormFront;
			setup.Characters = new[] { CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter };
		}

		// The start menu's scene holds its screen manager with the Continue button; it is loaded again to build it.
		private StartMenuScreen.ScreenManager StartMenu()
		{
			// The builder is added only when BuildScene differs from the value it was last added
			// under, so it is added once per BuildScene value.
			if (SceneManager.BuildScene != _built)
			{
				OnSceneLoad(GameScreen.Id.StartMenu, root => _continue = Widget<Button>(_menu = root.AddComponent<StartMenuScreen.ScreenManager>(), "_continueButton"));
				_built = SceneManager.BuildScene;
			}
			// Clearing _menu first lets the wait below tell the newly built manager from the
			// previous one.
			_menu = null;
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
			Assert.True(EngineLoop.RunUntil(() => _menu != null && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			return _menu;
		}
	}
}
