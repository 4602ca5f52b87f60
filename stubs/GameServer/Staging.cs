// Stand-in for the game server's staging service: internet games that hosts advertise, each under a six-letter code, kept with
// the host's address and the port it names and dropped when no longer refreshed; found by filters (public games) or by code.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace MIMELIO.GameServerStandIn
{
	internal sealed class Staging
	{
		// The game re-sends its advert every 10 s (InternetDiscovery.UpdateInterval).
		private static readonly TimeSpan Keep = TimeSpan.FromSeconds(30);

		public sealed class Advert
		{
			public string game_id;
			public bool private_game;
			public int book;
			public int num_players;
			public int player_count;
			public int table_talk;
			public int difficulty;
			public int[] characters;
			public int port;
			public bool allowSpectators;
		}

		public sealed class Search
		{
			public string game_id;
			public int min_players;
			public int max_players;
			public int[] books;
		}

		private sealed class Game
		{
			public Advert Advert;
			public string Address;
			public DateTime Seen;
		}

		private readonly Dictionary<string, Game> _games = new Dictionary<string, Game>();

		public Reply Advertise(Advert advert, string address)
		{
			DropStale();
			string id = advert.game_id;
			if (string.IsNullOrEmpty(id) || !_games.ContainsKey(id))
			{
				do
				{
					id = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ", 6);
				}
				while (_games.ContainsKey(id));
			}
			advert.game_id = id;
			_games[id] = new Game { Advert = advert, Address = address, Seen = DateTime.UtcNow };
			return Reply.Json(new { ok = true, game_id = id });
		}

		public Reply Remove(Advert advert)
		{
			return Reply.Json(new { ok = _games.Remove(advert.game_id ?? "") });
		}

		public Reply Find(Search search)
		{
			DropStale();
			var found = new List<object>();
			foreach (Game game in _games.Values)
			{
				Advert a = game.Advert;
				bool match = string.IsNullOrEmpty(search.game_id)
					? !a.private_game && a.num_players >= search.min_players && a.num_players <= search.max_players
						&& (search.books == null || search.books.Length == 0 || Array.IndexOf(search.books, a.book) >= 0)
					: a.game_id == search.game_id;
				if (match)
				{
					found.Add(new { a.game_id, a.num_players, a.player_count, characters = a.characters ?? new int[0], game_port = a.port, game_address = game.Address, a.book, a.table_talk, a.difficulty });
				}
			}
			return Reply.Json(new { ok = true, games = found });
		}

		private void DropStale()
		{
			foreach (KeyValuePair<string, Game> game in new List<KeyValuePair<string, Game>>(_games))
			{
				if (DateTime.UtcNow - game.Value.Seen > Keep)
				{
					_games.Remove(game.Key);
				}
			}
		}
	}
}
