/*
 * Keeps persistent per-id win and loss tallies in a JSON file under the persistent data path, and
 * checks achievements at game end. The lazily created singleton loads the file on first access.
 * OnVictory and OnDefeat each clear their own arrays, reload them from disk, add one for each
 * character of each player and for the current book, and then save. OnVictory also tests
 * achievements after counting. The arrays are indexed by the id cast to int.
 */
using System;
using System.IO;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO
{
	public class Achievements
	{
		public static Achievements Instance
		{
			get
			{
				if (Achievements._instance == null)
				{
					Achievements._instance = new Achievements();
					Achievements._instance.LoadState();
				}
				return Achievements._instance;
			}
		}

		private Achievements()
		{
			this._achievementsPath = Application.persistentDataPath + "/ach.json";
		}

		public void OnVictory()
		{
			// Clearing the arrays and then reloading makes the in-memory counts match the file. If
			// the file is unreadable, LoadState writes these zeroed arrays instead.
			int num = 0;
			while (num < 13 && this._state.Ch.Length > num)
			{
				this._state.Ch[num] = 0;
				num++;
			}
			int num2 = 0;
			while (num2 < 18)
			{
				this._state.Bk[num2] = 0;
				num2++;
			}
			this.LoadState();
			GameState gameState = Session.Instance.GameState;
			for (int i = 0; i < gameState.Players.Length; i++)
			{
				Player player = gameState.Players[i];
				for (int j = 0; j < player.Characters.Length; j++)
				{
					Character character = player.Characters[j];
					int[] ch = this._state.Ch;
					int num3 = (int)character.Id;
					// A character id that appears twice among the players is counted twice. Every
					// id must fall inside the array.
					ch[num3]++;
				}
			}
			int[] bk = this._state.Bk;
			int bookId = (int)gameState.BookId;
			bk[bookId]++;
			// Counts are raised before the conditions run, so win-count conditions include this
			// victory. For example, with Bk at 2 before the game and NumWins at 3, the condition
			// passes now.
			MIMELIO.Data.Achievement[] achievements = StaticData.Achievements;
			for (int k = 0; k < achievements.Length; k++)
			{
				MIMELIO.Data.Achievement achievement = achievements[k];
				bool flag = true;
				// An achievement with no conditions passes; evaluation stops at the first failing
				// condition.
				for (int l = 0; l < achievement.Conditions.Length; l++)
				{
					flag &= achievement.Conditions[l].IsEarned();
					if (!flag)
					{
						break;
					}
				}
				// No record of achievements already raised is kept here, so one whose conditions
				// still hold fires again on every later victory.
				if (flag)
				{
					Action<MIMELIO.Data.Achievement> onAchieved = this.OnAchieved;
					if (onAchieved != null)
					{
						onAchieved(achievement);
					}
				}
			}
			this.SaveState();
		}

		public void OnDefeat()
		{
			for (int i = 0; i < 13; i++)
			{
				this._state.ChL[i] = 0;
			}
			for (int j = 0; j < 18; j++)
			{
				this._state.BkL[j] = 0;
			}
			this.LoadState();
			GameState gameState = Session.Instance.GameState;
			for (int k = 0; k < gameState.Players.Length; k++)
			{
				Player player = gameState.Players[k];
				for (int l = 0; l < player.Characters.Length; l++)
				{
					Character character = player.Characters[l];
					int[] chL = this._state.ChL;
					int num = (int)character.Id;
					chL[num]++;
				}
			}
			int[] bkL = this._state.BkL;
			int bookId = (int)gameState.BookId;
			bkL[bookId]++;
			this.SaveState();
		}

		public int CharacterWins(CharacterId id)
		{
			return this._state.Ch[(int)id];
		}

		public int BookVictories(BookId id)
		{
			return this._state.Bk[(int)id];
		}

		public int CharacterTotal(CharacterId id)
		{
			return this._state.Ch[(int)id] + this._state.ChL[(int)id];
		}

		public int BookTotal(BookId id)
		{
			return this._state.Bk[(int)id] + this._state.BkL[(int)id];
		}

		public void SaveState()
		{
			try
			{
				// Write failures are logged and swallowed, and the in-memory counts stay
				// unchanged.
				File.WriteAllText(this._achievementsPath, JsonUtility.ToJson(this._state));
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Copies orig into a zero-filled array of newSize. Callers pass only sizes larger than
		/// orig.Length.
		/// </summary>
		private void ResizeArray(int[] orig, out int[] newArray, int newSize)
		{
			newArray = new int[newSize];
			int num = 0;
			while (num < orig.Length)
			{
				newArray[num] = orig[num];
				num++;
			}
			while (num < newSize)
			{
				newArray[num] = 0;
				num++;
			}
		}

		public void LoadState()
		{
			string text = null;
			try
			{
				// Any read failure, including a missing file, leaves text null.
				text = File.ReadAllText(this._achievementsPath);
			}
			catch (Exception)
			{
			}
			// With no readable data, the current state is written out as the initial file and
			// nothing is merged.
			if (text == null)
			{
				try
				{
					File.WriteAllText(this._achievementsPath, JsonUtility.ToJson(this._state));
					return;
				}
				catch (Exception)
				{
					Debug.LogError("Failed to create options file");
					return;
				}
			}
			JsonUtility.FromJsonOverwrite(text, this._state);
			// Arrays read shorter than the expected sizes are padded with zeros so that indexing
			// by id stays in range. Longer arrays are kept as they are.
			if (this._state.Ch.Length < 13)
			{
				int[] newArray;
				this.ResizeArray(this._state.Ch, out newArray, 13);
				this._state.Ch = newArray;
			}
			if (this._state.ChL.Length < 13)
			{
				int[] newArray2;
				this.ResizeArray(this._state.ChL, out newArray2, 13);
				this._state.ChL = newArray2;
			}
			if (this._state.Bk.Length < 18)
			{
				int[] newArray3;
				this.ResizeArray(this._state.Bk, out newArray3, 18);
				this._state.Bk = newArray3;
			}
			if (this._state.BkL.Length < 18)
			{
				int[] newArray4;
				this.ResizeArray(this._state.BkL, out newArray4, 18);
				this._state.BkL = newArray4;
			}
		}

		private static Achievements _instance = null;

		public Action<MIMELIO.Data.Achievement> OnAchieved;

		private string _achievementsPath;

		private Achievements.AchievementState _state = new Achievements.AchievementState();

		[Serializable]
		public class AchievementState
		{
			public int[] Ch = new int[13];

			public int[] Bk = new int[18];

			public int[] ChL = new int[13];

			public int[] BkL = new int[18];
		}
	}
}
