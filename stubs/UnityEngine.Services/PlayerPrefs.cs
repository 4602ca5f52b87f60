// Stand-in for UnityEngine.PlayerPrefs (Unity engine): typed key/value settings kept in playerprefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static readonly object s_lock = new object();
		private static Dictionary<string, object> s_values;
		private static string s_file;

		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		public static bool HasKey(string key)
		{
			lock (s_lock)
			{
				return Values().ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_lock)
			{
				if (Values().Remove(key))
				{
					Save();
				}
			}
		}

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				Values().Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (s_lock)
			{
				JsonObject root = new JsonObject();
				foreach (KeyValuePair<string, object> kv in Values())
				{
					JsonObject entry = new JsonObject();
					if (kv.Value is int i)
					{
						entry["int"] = i;
					}
					else if (kv.Value is float f)
					{
						entry["float"] = f;
					}
					else
					{
						entry["string"] = (string)kv.Value;
					}
					root[kv.Key] = entry;
				}
				File.WriteAllText(s_file, root.ToJsonString());
			}
		}

		private static T Get<T>(string key, T defaultValue)
		{
			lock (s_lock)
			{
				return Values().TryGetValue(key, out object v) && v is T t ? t : defaultValue;
			}
		}

		/// <summary>
		/// Each Set, DeleteKey and DeleteAll here rewrites the whole file at once, while Unity
		/// keeps changes in memory until Save or application quit.
		/// </summary>
		private static void Set(string key, object value)
		{
			lock (s_lock)
			{
				Values()[key] = value;
				Save();
			}
		}

		// Loads the file again when persistentDataPath has changed (tests point MIMELIO_DATA_PATH elsewhere).
		private static Dictionary<string, object> Values()
		{
			// Unity keeps prefs in the registry or a platform preference file, not under
			// persistentDataPath.
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
			if (s_values != null && file == s_file)
			{
				return s_values;
			}
			s_file = file;
			s_values = new Dictionary<string, object>();
			if (!File.Exists(file))
			{
				return s_values;
			}
			try
			{
				if (JsonNode.Parse(File.ReadAllText(file)) is JsonObject root)
				{
					foreach (KeyValuePair<string, JsonNode> kv in root)
					{
						if (kv.Value is JsonObject entry)
						{
							if (entry["int"] is JsonNode i)
							{
								s_values[kv.Key] = i.GetValue<int>();
							}
							else if (entry["float"] is JsonNode f)
							{
								s_values[kv.Key] = f.GetValue<float>();
							}
							else if (entry["string"] is JsonNode s)
							{
								s_values[kv.Key] = s.GetValue<string>();
							}
						}
					}
				}
			}
			catch (System.Text.Json.JsonException e)
			{
				Debug.LogWarning("PlayerPrefs: ignoring unreadable " + file + ": " + e.Message);
			}
			return s_values;
		}
	}
}
