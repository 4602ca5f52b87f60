// The guest of a LAN or direct game, run by NetworkGameTests as a second process (the Unity stand-in runs one player loop
// per process; the host is the test's): dotnet NetworkGuest.dll lan|direct <host port> <closed port>. It finds the host on
// the LAN panel (lan) or types its address (direct: first with the closed port, whose refusal it reports) and joins on the
// Join Direct Game screen, picks two characters, is ready, plays to its turn and passes, reports lines starting "GUEST" on
// stdout, and leaves by ending.
using System;
using System.Diagnostics;
using System.Threading;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.JoinInternetDirectGame;
using MIMELIO.JoinInternetGameScreen;
using MIMELIO.Net.Payload;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MIMELIO.Example.Program;
using JoinScreen = MIMELIO.JoinInternetDirectGame.ScreenManager;

namespace MIMELIO.Tests.Network
{
	public static class Guest
	{
		// The host takes seat 0 as it starts hosting, so the guest gets seat 1.
		public const int Seat = 1;

		public static int Main(string[] args)
		{
			if (!Program.StartCore())
			{
				return 1;
			}
			Screens.BuildOnLoad();
			if (args[0] == "lan")
			{
				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinInternetGame);
				LANGamesPanel panel = Until(() => Find<LANGamesPanel>());
				LANGameListEntry entry = Until(() => Find<LANGameListEntry>());
				Report("FOUND " + entry.Name);
				entry.GetComponent<Toggle>().isOn = true;
				Get<TMP_InputField>(panel, "_playerNameField").text = "Guest";
				panel.OnConnectButton();
			}
			else
			{
				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.JoinDirectGame);
				JoinScreen connect = Until(() => ScreenWrangler.Instance.TransitioningScreen ? null : Find<JoinScreen>());
				Get<TMP_InputField>(connect, "_playerNameField").text = "Guest";
				Get<TMP_InputField>(connect, "_gamePortField").text = args[2];
				// The last letter of a valid host name deleted within the address check's interval is checked once it is over.
				foreach (string typed in new[] { "localhost", "localhos" })
				{
					Get<TMP_InputField>(connect, "_hostAddressField").text = typed;
					connect.OnConnectValueChanged(typed);
				}
				Stopwatch typing = Stopwatch.StartNew();
				Until(() => typing.Elapsed.TotalSeconds > 2.5 ? "" : null);
				Report("ADDRESS localhos " + Get<Button>(connect, "_connectDisconnectButton").interactable);
				Get<TMP_InputField>(connect, "_hostAddressField").text = "127.0.0.1";
				connect.ConnectDisconnect();
				ConnectFailedDialog failed = Get<ConnectFailedDialog>(connect, "_connectFailedDialog");
				Report("REFUSED " + Until(() => failed.gameObject.activeSelf ? failed.Content.text : null));
				connect.OnConfirmConnectFailedDialog();
				Until(() => failed.gameObject.activeSelf ? null : "");
				Get<TMP_InputField>(connect, "_gamePortField").text = args[1];
				connect.ConnectDisconnect();
			}

			JoinScreen join = Until(() => Find<JoinScreen>());
			Until(() => Session.Instance?.GameState);
			Report("JOINED");
			join.OnSlotChange(Seat, 0);
			join.OnCharacterSelectionChange(CharacterId.SusanRodriguez);
			join.OnSlotChange(Seat, 1);
			join.OnCharacterSelectionChange(CharacterId.MichaelCarpenter);
			join.OnReadyButton(true);

			Until(() => PlaySequencer.Instance?.CurrentState is PreGamePlanning ? "" : null);
			Report("PLANNING");
			GameState state = Session.Instance.GameState;
			Until(() => PlaySequencer.Instance.CurrentState is PlayerTurn && state.ActivePlayerIdx == Seat ? "" : null);
			int turnIdx = state.TurnIdx;
			int fate = state.AvailableFate;
			Session.Instance.Bridge.BroadcastMessage(new Passed(state.GetCharacterId(Seat, state.ActiveCharacterIdx)));
			Until(() => PlaySequencer.Instance.CurrentState is PlayerTurn && state.TurnIdx != turnIdx ? "" : null);
			Report("TURN " + fate + " " + state.AvailableFate + " " + state.ActivePlayerIdx + "/" + state.ActiveCharacterIdx);
			return EngineLoop.Exceptions.Count;
		}

		public static T Find<T>() where T : UnityEngine.Object
		{
			T[] found = UnityEngine.Object.FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		private static void Report(string line)
		{
			Console.WriteLine("GUEST " + line);
		}

		// Runs the player loop in real time, as Unity does (frames at most a third of a second; the keep-alive timers of both
		// sides count this time), until the value is there; a minute at most.
		public static T Until<T>(Func<T> value) where T : class
		{
			var clock = Stopwatch.StartNew();
			float last = 0f;
			T found;
			while ((found = value()) == null)
			{
				if (clock.Elapsed.TotalMinutes > 1)
				{
					throw new TimeoutException("Gave up waiting in " + ScreenWrangler.Instance.ActiveScreen + ", play state " + PlaySequencer.Instance?.CurrentState);
				}
				Thread.Sleep(1);
				float now = (float)clock.Elapsed.TotalSeconds;
				EngineLoop.Tick(Math.Min(now - last, 1f / 3f));
				last = now;
			}
			return found;
		}
	}
}
