// Stand-in for the game server's bug report intake: keeps each report the game sends (BugReporter's JSON) in its own file.
using System;
using System.IO;
using System.Text.Json;

namespace MIMELIO.GameServerStandIn
{
	internal sealed class BugReports
	{
		private readonly string _folder;
		private readonly Action<string> _print;

		public BugReports(string folder, Action<string> print)
		{
			_folder = folder;
			_print = print;
		}

		public Reply Keep(string body)
		{
			string description;
			using (JsonDocument report = JsonDocument.Parse(body))
			{
				JsonElement field;
				description = report.RootElement.TryGetProperty("Description", out field) ? field.ToString() : "";
			}
			Directory.CreateDirectory(_folder);
			string file = Path.Combine(_folder, "report-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + StandInServer.NewToken(3) + ".json");
			File.WriteAllText(file, body);
			_print("Bug report kept in " + file + ": " + description);
			return Reply.Json(new { ok = true });
		}
	}
}
