using MIMELIO.Data;
using MIMELIO;
using MIMELIO.Net;
using System;

namespace MIMELIO
{
public class GameStats
{
	private static GameStats _instance = null;

		private GameStats ()
		{
		}

	/// <summary>
	/// Created on first access; the private constructor keeps this the only instance.
	/// </summary>
	public static GameStats Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameStats();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Both hooks stay null until subscribed, so every call checks before invoking.
	/// </summary>
	public Action<string> OnIncrementStat;
	public Action OnSaveStats;

	public void GameStarting ()
	{
		var gameState = Session.Instance.GameState;
		// don't track stats on clients
		if (gameState.GameType == GameType.Lan || gameState.GameType == GameType.Direct || gameState.GameType == GameType.Online)
		{
			// Networked games count only on the host, so each game is recorded once.
			if (Session.Instance.Bridge.Host == null) {
				return;
			}
		}

		// track game count
		if (OnIncrementStat != null) OnIncrementStat("games_started");
		// track book played (should map back to id so don't use .name)
		if (OnIncrementStat != null) OnIncrementStat("book_played_" + gameState.BookId.ToString().ToLower());
		// track number of players
		if (OnIncrementStat != null) OnIncrementStat("player_count_" + gameState.NumberOfPlayers);
		// track game type 
		if (OnIncrementStat != null) OnIncrementStat("gametype_" + gameState.GameType.ToString().ToLower());
		// track desired loadouts
		for (int i = 0; i < gameState.NumberOfPlayers; i++)
		{
			// Players must hold at least NumberOfPlayers entries; four players also give
			// player_count_4 above.
			var player = gameState.Players[i];
			for (int j = 0; j < player.Characters.Length; j++)
			{
				var id = player.Characters[j].Id;
				// Unset slots are skipped so empty loadout positions add no stat.
				if (id != CharacterId.Unset)
				{
					if (OnIncrementStat != null) OnIncrementStat("character_" + id.ToString());
				}
			}
		}

		// save upcoming stats
		if (OnSaveStats != null) OnSaveStats();
	}

	public void GameEnding ()
	{
		var gameState = Session.Instance.GameState;
		// don't track stats on clients
        if ( gameState.GameType == GameType.Lan || gameState.GameType == GameType.Direct || gameState.GameType == GameType.Online )
		{
			if (Session.Instance.Bridge.Host == null)
			{
				return;
			}
		}

		// track played game
		if (OnIncrementStat != null) OnIncrementStat("games_played");
		// save if game was won
		if (gameState.CheckVictory())
		{
			if (OnIncrementStat != null) OnIncrementStat("book_won_" + gameState.BookId.ToString().ToLower());
		}

		// save upcoming stats
		if (OnSaveStats != null) OnSaveStats();
	}
}
}
