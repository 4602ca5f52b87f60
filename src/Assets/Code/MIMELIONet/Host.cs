/*
 * Server-side staging role that builds per-player character permissions and fills the game state's
 * character slots. The constructor hands the instance to RegisterHandlers, sizes the player array
 * from Session.Instance.GameState and, for local or solitaire games, gives each player the local
 * permission set. AssignHarry picks the player who will hold HarryDresden, preferring a
 * SelectedHarry choice, and AssignRandoms fills the remaining empty slots with distinct enabled
 * characters the player is permitted. Disconnect and resignation messages go to a callback or the
 * resigned overlay; the other handlers accept without acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Net
{
	public class Host : StagingRole
	{
		public Action<int,string> DisconnectedHandler;

		protected GameState _gameState;
		protected Player[] _players;
		/// <summary>
		/// One permission array per player, indexed by character id; AssignRandoms reads entries 0
		/// to _characterCount - 1, so each array must be at least that long.
		/// </summary>
		protected bool[][] _characterPermissions;
		protected int _characterCount;
		
		public Host ()
		{
			RegisterHandlers(this);

			_gameState = Session.Instance.GameState;
			_players = new Player[_gameState.NumberOfPlayers];
			_characterCount = StaticData.CharacterDecks.Length;

			_characterPermissions = new bool[_gameState.NumberOfPlayers][];
			// Only local or solitaire games are filled here; for other games the rows stay null
			// until SetCharacterPermissions supplies them, and AssignRandoms would fail on a null
			// row.
			if (_gameState.IsLocalGame || _gameState.GameType == GameType.Solitaire)
			{
				for (var i = 0; i < _gameState.NumberOfPlayers; ++i)
				{
					_characterPermissions[i] = AppManager.Instance.LocalCharacterPermissions;
				}
			}
		}

		public Player[] Players { get { return _players; } }

		/// <summary>
		/// Clears the host-side entry only; the player's data in the game state is left untouched.
		/// </summary>
		public void RemovePlayer(int i)
		{
			if ( (i < 0) || (i >= _players.Length))
			{
				Debug.LogError("Attempting to remove a player with a non-existent player ID");
				return;
			}

			_players[i] = null;
		}

		public void SetCharacterPermissions(int player, bool[] permissions)
		{
			_characterPermissions[player] = permissions;
		}

		public void AssignPlayerCharacter(int player, int slot, CharacterId characterId)
		{
			// The guard looks at the host-side _players entry, but the write goes to the game
			// state's player record.
			if (_players[player] == null)
			{
				Debug.LogError("Attempting to assign character to a null player.");
				return;
			}

			_gameState.Players[player].Characters[slot].Id = characterId;
		}

		/// <summary>
		/// Must run before AssignRandoms: it needs an Undefined slot, and AssignRandoms fills every
		/// empty slot it can.
		/// </summary>
		public void AssignHarry()
		{
			for (var i = 0; i < _gameState.NumberOfPlayers; ++i)
			{
				// The loop does not stop at the first match, so if several players set
				// SelectedHarry, the highest index wins. No slot is changed in that case.
				if (_gameState.Players[i].SelectedHarry)
				{
					_gameState.HarryPlayer = i;
				}
			}

			// Relies on HarryPlayer being negative when nobody selected Harry; any non-negative
			// value ends the method here.
			if (_gameState.HarryPlayer >= 0)
			{
				return;
			}

			// A player qualifies when at least one slot is Undefined, and is added once thanks to
			// the break. Example: player 0 has slots [A, Undefined] and player 1 has [B, C], so
			// the list is [0] and Harry goes into player 0's slot 1.
			var potentialHarryCandidates = new List<int>();
			for (int i = 0; i < _gameState.NumberOfPlayers; i++)
			{
				var player = _gameState.Players[i];
				for (var j = 0; j < player.Characters.Length; j++)
				{
					if (player.Characters[j].Id != CharacterId.Undefined)
					{
						// something in this slot.
						continue;
					}

					potentialHarryCandidates.Add(i);
					break;
				}
			}

			if (potentialHarryCandidates.Count == 0)
			{
				Debug.LogError("FATAL ERROR: No character slot found to play Harry.");
				return;
			}

			// Range with integer bounds excludes the maximum, so the index always falls within the
			// list.
			_gameState.HarryPlayer = potentialHarryCandidates[UnityEngine.Random.Range(0, potentialHarryCandidates.Count)];
			var hPlayer = _gameState.Players[_gameState.HarryPlayer];
			for (var j = 0; j < hPlayer.Characters.Length; j++)
			{
				if (hPlayer.Characters[j].Id != CharacterId.Undefined)
				{
					// something in this slot.
					continue;
				}

				hPlayer.Characters[j].Id = CharacterId.HarryDresden;
				break;
			}
		}

		/// <summary>
		/// Gives each remaining Undefined slot a random character that is enabled, not yet used by
		/// anyone and permitted for that player, so no character appears twice.
		/// </summary>
		public void AssignRandoms()
		{
			var charCount = StaticData.CharacterDecks.Length;
			var remainingChars = new HashSet<CharacterId>();
			// Deck positions double as character ids; null or disabled decks never enter the pool.
			for( var i = 0; i < charCount; ++i)
			{
				if ((StaticData.CharacterDecks[i] == null)
					|| !StaticData.CharacterDecks[i].Enabled)
				{
					continue;
				}
				
				remainingChars.Add((CharacterId)i);
			}

			// Characters already placed, including Harry, are removed from the pool before any
			// random pick.
			for (var j = 0; j < _gameState.NumberOfPlayers; j++)
			{
				var player = _gameState.Players[j];
				for (var j1 = 0; j1 < player.Characters.Length; j1++)
				{
					if (player.Characters[j1].Id != CharacterId.Undefined)
					{
						remainingChars.Remove(player.Characters[j1].Id);
					}
				}
			}

			for (var j = 0; j < _gameState.NumberOfPlayers; j++)
			{
				var player = _gameState.Players[j];
				for( var j1 = 0; j1 < player.Characters.Length; ++j1)
				{
					if (player.Characters[j1].Id != CharacterId.Undefined)
					{
						continue;
					}

					var candidateList = new List<CharacterId>();
					var permissions = _characterPermissions[j];
					for (var k = 0; k < _characterCount; ++k)
					{
						// Example: enabled decks 0 to 3, character 2 already taken, player allowed
						// 1 and 2, so the candidates are [1].
						if (permissions[k] && remainingChars.Contains((CharacterId)k))
						{
							candidateList.Add((CharacterId) k);
						}
					}

					// Returning here leaves this slot and every later slot Undefined.
					if (candidateList.Count == 0)
					{
						Debug.LogError("FATAL ERROR: No available characters for player " + j);
						return;
					}

					var characterId = candidateList[UnityEngine.Random.Range(0, candidateList.Count)];
					Debug.Log("Assigning " + characterId + " to Player " + j + " Character slot " + j1);
					player.Characters[j1].Id = characterId;

					// Removing the pick keeps later slots, for this and other players, from
					// drawing the same character.
					remainingChars.Remove(characterId);
				}
			}
		}

		public bool HandleMessage(PlayerDisconnected payload)
		{
			if (DisconnectedHandler != null)
			    DisconnectedHandler(payload.PlayerIdx, payload.Name);

            Debug.LogFormat("Player {0} [{1}] disconnected.", payload.PlayerIdx, payload.Name);
			return true;
		}

		public bool HandleMessage(PlayerResigned payload)
		{
		    var playScreenManager = PlayScreenManager.Instance;
		    if (payload == null)
		    {
                Debug.LogError("null payload");
		    }

			playScreenManager.ShowResignedOverlay(payload.PlayerIdx);
			return true;
		}

		public override bool HandleMessage(Join payload) { return true; }
		public override bool HandleMessage(CancelJoin payload) { return true; }
		public override bool HandleMessage(CancelReadyToStart payload) { return true; }
		public override bool HandleMessage(PlayerCanceledJoin payload) { return true; }
		public override bool HandleMessage(PlayerSelectedCharacter payload) { return true; }
		public override bool HandleMessage(ReadyToStart payload) { return true; }
		public override bool HandleMessage(StartGame startGame) { return true; }
		public override bool HandleMessage(PlayerSelectedCharacterVariants payload) { return true;	}
		public override bool HandleMessage(SelectCharacter payload) { return true; }
		public override bool HandleMessage(SelectCharacterVariants payload) { return true; }
	}
	
}
