// Stand-in for the game's server and accounts service, as a program: serves on 127.0.0.1 until stopped (Ctrl+C).
//   dotnet run --project stubs/GameServer [-- --port 8470 --accounts FILE --data DIR]
// The port defaults to that of $MIMELIO_GAME_SERVER (the game's setting), else 8470; the accounts to accounts.txt beside
// the program; the data folder (bug reports) to ~/.local/share/MIMELIO-GameServer.
using System;
using System.IO;
using System.Threading;

namespace MIMELIO.GameServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string setting = Environment.GetEnvironmentVariable("MIMELIO_GAME_SERVER");
			int port = string.IsNullOrEmpty(setting) ? StandInServer.DefaultPort : new Uri(setting).Port;
			string accounts = Path.Combine(AppContext.BaseDirectory, "accounts.txt");
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIMELIO-GameServer");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--accounts": accounts = args[i + 1]; break;
					case "--data": data = args[i + 1]; break;
				}
			}

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			using (StandInServer server = StandInServer.Start(port, accounts, data, Console.WriteLine))
			{
				Console.WriteLine("Game server stand-in on " + server.Url + " (accounts " + accounts + ", data " + data + "); Ctrl+C stops it.");
				stop.Wait();
			}
		}
	}
}
