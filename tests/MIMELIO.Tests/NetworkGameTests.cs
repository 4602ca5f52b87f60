using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using MIMELIO.Tests.Network;
using MIMELIO.UI;
using UnityEngine;
using Xunit;
using static MIMELIO.Example.Program;
using StagingScreen = MIMELIO.StagingOnlineDirectScreen.ScreenManager;

namespace MIMELIO.Tests
{
	// A LAN or direct game between the host, here, and a guest in a second process (tests/NetworkGuest), over loopback.
	public class NetworkGameTests : GameTestBase
	{
		private readonly ConcurrentQueue<string> _guestLines = new ConcurrentQueue<string>();
		private Process _guest;
		private string _left;

		[Fact]
		public void ADirectGameIsJoinedAfterARefusedConnectionStagedAndPlayedInStepAndTheGuestLeavingIsShownToTheHost()
		{
			PlayToTheGuestsTurnAndBack(GameType.Direct);
			Assert.Equal("GUEST ADDRESS localhos False", GuestLine("ADDRESS"));
			Assert.Equal("GUEST REFUSED No game is being hosted at that address and port.", GuestLine("REFUSED"));

			// The guest has ended: the host is told who left, as the play screen shows it.
			Assert.Equal(Guest.Seat + " Guest", Until(() => _left));
			Assert.True(_guest.WaitForExit(10000));
			Assert.Equal(0, _guest.ExitCode);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void ALanGameIsFoundJoinedStagedAndPlayedInStep()
		{
			PlayToTheGuestsTurnAndBack(GameType.Lan);

			Assert.Contains("GUEST FOUND Host's game", _guestLines);
			Assert.True(_guest.WaitForExit(10000));
			Assert.Equal(0, _guest.ExitCode);
			Assert.Empty(EngineLoop.Exceptions);
		}

		// The host sets up and hosts the game as the setup and staging screens do, the guest joins, both pick characters and
		// are ready, the host starts and gives the guest the first turn, the guest passes; both see the same fate and turn.
		private void PlayToTheGuestsTurnAndBack(GameType type)
		{
			Environment.SetEnvironmentVariable("MIMELIO_LAN_SERVER_PORT", FreePort(SocketType.Dgram).ToString());
			Environment.SetEnvironmentVariable("MIMELIO_LAN_CLIENT_PORT", FreePort(SocketType.Dgram).ToString());
			Assert.True(Program.StartCore());
			Screens.BuildOnLoad();

			SetupOptions setup = AppManager.Instance.Options.SetupOptions;
			setup.GameType = type;
			setup.NumberOfPlayers = 2;
			setup.BookId = BookId.StormFront;
			NetworkGameOptions network = AppManager.Instance.Options.NetworkGameOptions;
			network.HostedGameName = "Host's game";
			network.HostedGamePort = FreePort(SocketType.Stream);
			network.PlayerName = "Host";
			AppManager.Instance.CreateSession().InitializeGameState();
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StagingOnlineDirect);
			StagingScreen staging = Until(() => ScreenWrangler.Instance.TransitioningScreen ? null : Guest.Find<StagingScreen>());
			staging.StartHosting();
			// The host leaves the game it hosts and joins it again, as the join toggle does; the guest still fills the game.
			staging.OnToggleJoinGame();
			staging.OnToggleJoinGame();

			StartGuest(type == GameType.Lan ? "lan" : "direct", network.HostedGamePort);
			InetPlayerRow guestRow = Get<InetPlayerRow[]>(staging, "_playerRows")[Guest.Seat];
			Until(() => guestRow.PlayerName == "Guest" ? guestRow : null);
			staging.OnSlotChange(0, 0);
			staging.OnCharacterSelectionChange(CharacterId.HarryDresden);
			staging.OnSlotChange(0, 1);
			staging.OnCharacterSelectionChange(CharacterId.KarrinMurphy);
			Until(() => guestRow.ReadyToStart ? guestRow : null);
			staging.OnToggleReady(true);
			staging.OnOnwardButton();

			// Planning done, the host gives the guest's first character the first turn, as Table.FirstTurnSelected sends it.
			Until(() => PlaySequencer.Instance?.CurrentState is PreGamePlanning ? GuestLine("PLANNING") : null);
			Session.Instance.Bridge.Host.DisconnectedHandler += (player, name) => _left = player + " " + name;
			GameState state = Session.Instance.GameState;
			Assert.Equal(new[] { CharacterId.SusanRodriguez, CharacterId.MichaelCarpenter }, state.Players[Guest.Seat].Characters.Select(c => c.Id));
			Session.Instance.Bridge.BroadcastMessage(new FirstTurn(new Turn(Guest.Seat, 0)));
			int guestsTurn = state.GetTurnIdxForCharacterId(CharacterId.SusanRodriguez);

			// The guest passes, which costs a fate: the host's fate and next character are the guest's.
			string guestTurn = Until(() => GuestLine("TURN"));
			Until(() => PlaySequencer.Instance.CurrentState is PlayerTurn && state.TurnIdx != guestsTurn ? "" : null);
			Assert.Equal("GUEST TURN " + (state.AvailableFate + 1) + " " + state.AvailableFate + " " + state.ActivePlayerIdx + "/" + state.ActiveCharacterIdx, guestTurn);
		}

		private void StartGuest(string mode, int port)
		{
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NetworkGuest.dll"));
			start.ArgumentList.Add(mode);
			start.ArgumentList.Add(port.ToString());
			start.ArgumentList.Add(FreePort(SocketType.Stream).ToString());
			start.Environment["MIMELIO_DATA_PATH"] = Directory.CreateDirectory(Path.Combine(_dataPath, "guest")).FullName;
			_guest = new Process { StartInfo = start };
			_guest.OutputDataReceived += (sender, e) => _guestLines.Enqueue(e.Data ?? "");
			_guest.ErrorDataReceived += (sender, e) => _guestLines.Enqueue(e.Data ?? "");
			_guest.Start();
			_guest.BeginOutputReadLine();
			_guest.BeginErrorReadLine();
		}

		private string GuestLine(string start)
		{
			return _guestLines.FirstOrDefault(line => line.StartsWith("GUEST " + start));
		}

		private T Until<T>(Func<T> value) where T : class
		{
			try
			{
				return Guest.Until(value);
			}
			catch (TimeoutException e)
			{
				throw new TimeoutException(e.Message + "; the guest said:\n" + string.Join("\n", _guestLines), e);
			}
		}

		private static int FreePort(SocketType type)
		{
			using var socket = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Dgram ? ProtocolType.Udp : ProtocolType.Tcp);
			socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}

		public override void Dispose()
		{
			if (_guest != null && !_guest.HasExited)
			{
				_guest.Kill();
			}
			_guest?.Dispose();
			base.Dispose();
		}
	}
}
