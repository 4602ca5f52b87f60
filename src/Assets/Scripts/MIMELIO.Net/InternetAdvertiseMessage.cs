/*
 * A serializable plain data record holding a game id, two player counts, character numbers, a port
 * and address, plus three integer settings with defaults.
 */
using System;
using SimpleJSON;

namespace MIMELIO.Net {
	[Serializable]
	public class InternetAdvertiseMessage {
		public string game_id;
		public int num_players;
		public int player_count;
		public int[] characters;
		public int game_port;
		public string game_address;
        public int book = -1;
        public int table_talk = 1;
        public int difficulty = 1;
    }
}
