using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Flow;
using MIMELIO.GameDebug;
using StandInServer = MIMELIO.GameServerStandIn.StandInServer;
using MIMELIO.JoinInternetGameScreen;
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using MIMELIO.Net.ServerComm;
using MIMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MIMELIO.Example.Program;

namespace MIMELIO.Tests
{
	// The online jobs against the game server stand-in (stubs/GameServer), started here on a free loopback port; the Core
	// scene's GameServer gets its address from MIMELIO_GAME_SERVER, as the example sets it.
	public class OnlineTests : GameTestBase
	{
		/// <summary>
		/// Written from the server's threads, hence a concurrent queue.
		/// </summary>
		private readonly ConcurrentQueue<string> _printed = new ConcurrentQueue<string>();
		private readonly StandInServer _server;

		public OnlineTests()
		{
			string accounts = Path.Combine(_dataPath, "accounts.txt");
			// One account, player2fa, with password right-pass-2 and two-factor sign-in on.
			File.WriteAllText(accounts, "player2fa  right-pass-2  on\n");
			// Port 0 lets the OS choose a port; the listener is stopped so the server can bind
			// that same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_server = StandInServer.Start(port, accounts, Path.Combine(_dataPath, "server"), _printed.Enqueue);
			// Set before StartCore, so the Core scene's GameServer finds this address.
			Environment.SetEnvironmentVariable("MIMELIO_GAME_SERVER", _server.Url);
			Assert.True(Program.StartCore());
			EngineLoop.Tick();
		}

		public override void Dispose()
		{
			// The base resets the loop and deletes the data folder, server files included, before
			// the server stops. The variable is cleared so later test classes do not reach a
			// stopped server.
			base.Dispose();
			_server.Dispose();
			Environment.SetEnvironmentVariable("MIMELIO_GAME_SERVER", null);
		}

		[Fact]
		public void SignsInWithThePasswordAndTheEmailedTwoFactorCodeOnceAfterACancelStaysSignedInThroughARefreshAndSignsOut()
		{
			string failure = null;
			GameServer.Instance.OnLoginFailed += error => failure = error;
			OptionsSectionNetwork network = OpenNetworkOptions();
			SignIn(network, "right-pass-2");
			RunUntil(() => GameServer.Instance.CurrentState == GameServer.LoginState.NeedTwofactor);
			network.OnCancel2FAButton();
			// Cancelling from NeedTwofactor must return to LoggedOut at once, with no tick.
			Assert.Equal(GameServer.LoginState.LoggedOut, GameServer.Instance.CurrentState);

			SignIn(network, "right-pass-2");
			RunUntil(() => GameServer.Instance.CurrentState == GameServer.LoginState.NeedTwofactor);
			// The code comes from the last email line for player2fa, so the second sign-in uses
			// its own code and not the code from the cancelled attempt.
			Find<TMP_InputField>(network, "_twofactorInput").text = _printed.Select(line => Regex.Match(line, @"^Email to player2fa: your sign-in code is (\d{6})$")).Last(code => code.Success).Groups[1].Value;
			network.OnConfirm2FAButton();
			RunUntil(() => GameServer.Instance.CurrentState == GameServer.LoginState.LoggedIn);
			Assert.Equal("player2fa", Find<TextMeshProUGUI>(network, "_usernameDisplay").text);
			// The username is also kept in PlayerPrefs, which the refresh below reads together
			// with the refresh token.
			Assert.Equal("player2fa", PlayerPrefs.GetString("username"));
			// Every sign-in request the confirmation started has been answered.
			RunFor(TimeSpan.FromSeconds(1));
			// A further second of frames passes; the server must then have printed exactly one
			// POST /login line, with no failure and the state still LoggedIn.
			Assert.Single(_printed, line => line.StartsWith("POST /login "));
			Assert.Null(failure);
			Assert.Equal(GameServer.LoginState.LoggedIn, GameServer.Instance.CurrentState);

			// The periodic refresh check, as it runs a day after signing in.
			GameServer.Instance.RefreshLogin(PlayerPrefs.GetString("username"), PlayerPrefs.GetString("refresh"));
			// The wait ends once the refresh request has been seen and the state has left
			// RestoringSession, so the next check reads the outcome.
			RunUntil(() => _printed.Any(line => line.StartsWith("POST /refresh ")) && GameServer.Instance.CurrentState != GameServer.LoginState.RestoringSession);
			Assert.Equal(GameServer.LoginState.LoggedIn, GameServer.Instance.CurrentState);

			network.OnLogoutButton();
			RunUntil(() => GameServer.Instance.CurrentState == GameServer.LoginState.LoggedOut);
			Assert.Contains(_printed, line => line.StartsWith("GET /logout "));
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			string failure = null;
			GameServer.Instance.OnLoginFailed += error => failure = error;
			SignIn(OpenNetworkOptions(), "wrong-pass-2");
			RunUntil(() => failure != null);
			// The server's refusal reaches OnLoginFailed as access_denied, and no code email is
			// printed.
			Assert.Equal("access_denied", failure);
			Assert.Equal(GameServer.LoginState.LoggedOut, GameServer.Instance.CurrentState);
			Assert.DoesNotContain(_printed, line => line.Contains("sign-in code"));
		}

		[Fact]
		public void HostedGamesAreListedWhenPublicAndFoundByCodeWhenPrivate()
		{
			// The host advertises as Staging Online Direct's ServerStaging does: a private game, then a public one.
			string advertised = null;
			InternetDiscovery.Instance.OnAdvertisementResult += id => advertised = id;
			int[] characters = { (int)CharacterId.HarryDresden, (int)CharacterId.KarrinMurphy };
			// The first argument marks this game private; ports 5801 and 5802 tell the two adverts
			// apart when each is handed on below.
			InternetDiscovery.Instance.AdvertiseServer(true, (int)BookId.StormFront, 2, 1, (int)TableTalkMode.Normal, (int)Difficulty.Wizard, characters, 5801, false);
			RunUntil(() => advertised != null);
			string privateCode = advertised;
			InternetDiscovery.Instance.AdvertiseServer(false, (int)BookId.StormFront, 2, 1, (int)TableTalkMode.Normal, (int)Difficulty.Wizard, characters, 5802, false);
			// The id changes on the second answer, so the wait ends holding the public game's id.
			RunUntil(() => advertised != privateCode);
			string publicCode = advertised;

			var publicPanel = new GameObject("PublicGames", typeof(RectTransform)).AddComponent<PublicGamesPanel>();
			Widget<Slider>(publicPanel, "_minPlayersSlider");
			Widget<Slider>(publicPanel, "_maxPlayersSlider");
			// The panel's serialized widgets are built as the scene wires them; the game list's
			// content is the ToggleGroup's own object, so entries placed there share one group.
			Widget<ScrollRect>(publicPanel, "_bookSelectionList").content = Widget<RectTransform>(publicPanel, null);
			ScrollRect list = Widget<ScrollRect>(publicPanel, "_gameList");
			list.content = Widget<ToggleGroup>(list, null).GetComponent<RectTransform>();
			// The template is marked as a prefab and filled like the entry prefab, so the panel
			// can clone it for each game it lists.
			Set(publicPanel, "_listEntryTemplate", ListEntry(EngineLoop.MarkAsPrefab(new GameObject("Entry", typeof(RectTransform))).AddComponent<GameListEntry>()));
			Set(publicPanel, "_hostInfoAddresses", new[] { Widget<TextMeshProUGUI>(publicPanel, null) });
			Widget<TextMeshProUGUI>(publicPanel, "_hostVersion");
			Widget<Button>(publicPanel, "_publicConnectButton");
			Widget<Toggle>(publicPanel, "_spectatorToggle");
			RunUntil(() => list.content.childCount > 0);
			// Only the public game may be listed; the private one must not appear.
			GameListEntry listed = Assert.Single(list.content.GetComponentsInChildren<GameListEntry>());
			Assert.Equal(publicCode, listed.HostInfo.Id);
			// The entry's toggle is turned on, as a click would do, before connecting.
			listed.GetComponent<Toggle>().isOn = true;
			publicPanel.OnConnectButton();
			// Connecting must hand the game on through AppManager.LanHostSelection with one
			// loopback endpoint and the port that was advertised.
			AssertHandedOn(publicCode, 5802);

			var privatePanel = new GameObject("PrivateGame", typeof(RectTransform)).AddComponent<PrivateGamePanel>();
			TMP_InputField code = Widget<TMP_InputField>(privatePanel, "_gameIdField");
			Widget<Button>(privatePanel, "_searchButton").gameObject.AddComponent<TextMeshProUGUI>();
			Widget<RectTransform>(privatePanel, "_searchingSpinner");
			Widget<TMP_InputField>(privatePanel, "_playerNameInput");
			Widget<TMP_InputField>(privatePanel, "_passwordField");
			Widget<Toggle>(privatePanel, "_spectatorToggle");
			Widget<RectTransform>(privatePanel, "_connectInfoSection");
			Widget<Button>(privatePanel, "_connectButton");
			GameListEntry found = ListEntry(Widget<GameListEntry>(privatePanel, "_gameEntry"));
			// The found-game entry starts hidden; the search shows it, which ends the wait below.
			found.gameObject.SetActive(false);
			EngineLoop.Tick();
			// The code is typed in lower case, so the search must match it whatever its case.
			code.text = privateCode.ToLowerInvariant();
			privatePanel.OnSearch();
			RunUntil(() => found.gameObject.activeSelf);
			privatePanel.OnConnectButton();
			AssertHandedOn(privateCode, 5801);
		}

		[Fact]
		public void ABugReportSentFromTheDialogIsKeptByTheServer()
		{
			PlaySoloToFirstTurn(new Turn(0, 0));
			// The Play scene's parts, not built here: its sequencer observer, and the view state its screen has started.
			new GameObject("SequencerObserver").AddComponent<SequencerObserver>();
			// The queued view state is made current, as the Play screen would have started it.
			ViewSequencer.Instance.CurrentState = ViewSequencer.Instance.PeekState();
			OptionsOverlay overlay = AppManager.Instance.OptionsOverlay;
			overlay.gameObject.SetActive(true);
			// Init(true) is used here with a game in progress, where the network options below use
			// Init(false), as when opened from the start menu.
			overlay.Init(true);
			EngineLoop.Tick();
			overlay.OnReportBug();
			EngineLoop.Tick();
			BugReportDialog dialog = overlay.GetComponentInChildren<BugReportDialog>();
			Find<TMP_InputField>(dialog, "_bugReportInputField").text = "The showdown never came after the last case was solved.";
			Find<TMP_InputField>(dialog, "_bugReportContactAddress").text = "tester@example.invalid";
			dialog.OnConfirmBugReport();
			// The server prints this line once it has stored the report, so the file is in its
			// bug_reports folder by then.
			RunUntil(() => _printed.Any(line => line.StartsWith("Bug report kept")));

			string[] kept = Directory.GetFiles(Path.Combine(_dataPath, "server", "bug_reports"));
			using (JsonDocument report = JsonDocument.Parse(File.ReadAllText(Assert.Single(kept))))
			{
				Assert.Equal("The showdown never came after the last case was solved.", report.RootElement.GetProperty("Description").GetString());
				Assert.Equal("tester@example.invalid", report.RootElement.GetProperty("Contact").GetString());
				// The report also carries the game in play, whose BookId is the solo game's book.
				Assert.Equal((int)BookId.StormFront, report.RootElement.GetProperty("Game").GetProperty("BookId").GetInt32());
			}
		}

		private static void AssertHandedOn(string gameId, int port)
		{
			GameHostInformation host = AppManager.Instance.LanHostSelection;
			Assert.Equal(gameId, host.Id);
			ServiceEndpoint endpoint = Assert.Single(host.Endpoints);
			Assert.Equal("127.0.0.1", endpoint.address);
			Assert.Equal(port, endpoint.port);
		}

		// The options overlay opened from the start menu, on its network section as that section's toggle shows it.
		private static OptionsSectionNetwork OpenNetworkOptions()
		{
			OptionsOverlay overlay = AppManager.Instance.OptionsOverlay;
			overlay.gameObject.SetActive(true);
			overlay.Init(false);
			// The section toggle is turned on and its handler is called, the two things a click
			// would do.
			Find<Toggle>(overlay, "OptionsSectionNetworkToggle").isOn = true;
			overlay.OnSectionToggle((int)OptionsOverlay.OptionsSection.Network);
			return overlay.GetComponentInChildren<OptionsSectionNetwork>();
		}

		private static void SignIn(OptionsSectionNetwork network, string password)
		{
			Find<TMP_InputField>(network, "_usernameInput").text = "player2fa";
			Find<TMP_InputField>(network, "_passwordInput").text = password;
			network.OnLoginButton();
		}

		// Runs the player loop for a while of real time.
		private static void RunFor(TimeSpan time)
		{
			Stopwatch clock = Stopwatch.StartNew();
			RunUntil(() => clock.Elapsed >= time);
		}

		// Runs the player loop until done; the stand-in answers on its own threads, so frames take a little real time.
		private static void RunUntil(Func<bool> done)
		{
			// The condition is checked before each frame, so a condition that is already true runs
			// no frame; the limit is 30 seconds of real time, not a count of frames.
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
				EngineLoop.Tick();
				Thread.Sleep(1);
			}
		}

		// A game list entry as its prefab holds it: its toggle, the four texts and five portraits its setters fill.
		private static GameListEntry ListEntry(GameListEntry entry)
		{
			// The toggle sits on the entry's own object, where the panel and the test find it with
			// GetComponent.
			entry.gameObject.AddComponent<Toggle>();
			foreach (string field in new[] { "_currentPlayerCountField", "_numberOfPlayersField", "_tableTalkField", "_difficultyField" })
			{
				Widget<TextMeshProUGUI>(entry, field);
			}
			var portraits = new Image[5];
			for (int i = 0; i < portraits.Length; i++)
			{
				portraits[i] = Widget<Image>(entry, null);
			}
			Set(entry, "_characterImages", portraits);
			return entry;
		}

		private static T Find<T>(Component owner, string child) where T : Component
		{
			// Finds the child by name and returns its component of type T.
			return owner.transform.Find(child).GetComponent<T>();
		}
	}
}
