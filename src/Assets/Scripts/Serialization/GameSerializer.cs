/*
 * Saves and restores a game session as one string: the session's game state as JSON, then the
 * sequencer's current play state, its staged states and its sequence states. Each JSON piece is
 * preceded by its length in zero-padded decimal digits, and each play state also carries its short
 * type name so reading can rebuild the right subclass. WriteString fills a shared StringBuilder in
 * a fixed order, and ReadString reads back in the same order, passing a position index by
 * reference through the Extract helpers. Both directions need Session.Instance and
 * PlaySequencer.Instance, otherwise they log an error and do nothing, and WriteString returns
 * null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using UnityEngine;

namespace MIMELIO.Serialization
{
	public static class GameSerializer
	{
		/// <summary>
		/// Cleared at the start of each WriteString and then filled by AppendPlayState, so its
		/// content lasts only until the next write.
		/// </summary>
		private static StringBuilder _buffer = new StringBuilder();
		/// <summary>
		/// Minimum digit counts for the length prefixes; each must equal the width of its format
		/// below, because reading takes at least this many digits.
		/// </summary>
		private const int GameStateSizeDigits = 4;
		private const int ListSizeDigits = 2;
		private const int StateNameLengthDigits = 2;
		private const int StateBodyLengthDigits = 3;

		/// <summary>
		/// "D4" pads with zeros, so 87 becomes "0087", while a longer value such as 12345 keeps all
		/// its digits.
		/// </summary>
		private const string GameStateSizeFormat = "D4";
		private const string ListSizeFormat = "D2";
		private const string StateNameLengthFormat = "D2";
		private const string StateBodyLengthFormat = "D3";

		public static bool CheckFile(string path)
		{
			return File.Exists(path);
		}

		public static void ReadFile(string path)
		{
			if(Session.Instance == null || PlaySequencer.Instance == null)
			{
				Debug.LogError("GameState and PlaySequencer must exist before GameSerializer can read a game file.");
				return;
			}
			ReadString(File.ReadAllText(path));
		}

		public static void ReadResource(string path)
		{
			if(Session.Instance == null || PlaySequencer.Instance == null)
			{
				Debug.LogError("GameState and PlaySequencer must exist before GameSerializer can read a game file.");
				return;
			}
			TextAsset objectToReadFrom = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			ReadString(objectToReadFrom.text);
		}

		public static void WriteFile(string path)
		{
			if(Session.Instance == null || PlaySequencer.Instance == null)
			{
				Debug.LogError("GameState and PlaySequencer must exist before GameSerializer can write a game file.");
				return;
			}
			File.WriteAllText(path, WriteString());
		}

		public static string WriteString()
		{
			if(Session.Instance == null || PlaySequencer.Instance == null)
			{
				Debug.LogError("GameState and PlaySequencer must exist before GameSerializer can serialize a game.");
				return null;
			}
			
			PlaySequencer sequencer = PlaySequencer.Instance;
			
			_buffer.Clear();

			// The output order is: game state length and JSON, current state, staged count and
			// entries, sequence count and entries, and ReadString must consume the fields in
			// exactly this order.
			string serializedState = JsonUtility.ToJson(Session.Instance.GameState);
			_buffer.Append(serializedState.Length.ToString(GameStateSizeFormat));
			_buffer.Append(JsonUtility.ToJson(Session.Instance.GameState));

			AppendPlayState(sequencer.CurrentState);

			List<PlayStateNode> stagedStates = sequencer.GetStagedStates();
			// The counts are read back as exactly two characters, so 3 is written as "03".
			_buffer.Append(stagedStates.Count.ToString(ListSizeFormat));
			for (int i = 0; i < stagedStates.Count; ++i)
			{
				AppendPlayState(stagedStates[i]);
			}

			List<PlayStateNode> sequenceStates = sequencer.GetSequenceStates();
			_buffer.Append(sequenceStates.Count.ToString(ListSizeFormat));
			for (int i = 0; i < sequenceStates.Count; ++i)
			{
				AppendPlayState(sequenceStates[i]);
			}

			return _buffer.ToString();
		}

		public static void ReadString(string data)
		{
			if(Session.Instance == null || PlaySequencer.Instance == null)
			{
				Debug.LogError("GameState and PlaySequencer must exist before GameSerializer can deserialize a game.");
				return;
			}
			
			PlaySequencer sequencer = PlaySequencer.Instance;
			
			int pos = 0;
			// Each extract moves pos past what it consumed, so "0012" followed by a 12-character
			// JSON string yields a size of 12, and pos reaches 16 after the JSON is read.
			int gameStateSize = ExtractLength(data, ref pos, GameStateSizeDigits);
			JsonUtility.FromJsonOverwrite(ExtractString(data, ref pos, gameStateSize), Session.Instance.GameState);

			Debug.Log("Loaded GameState");

			sequencer.CurrentState = ExtractPlayState(data, ref pos);
			// Nodes are rebuilt from JSON alone, so each one gets its Sequencer set after it is
			// extracted.
			sequencer.CurrentState.Sequencer = sequencer;
			Debug.Log("CurrentState: " + sequencer.CurrentState);

			int stagingStackSize = int.Parse(ExtractString(data, ref pos, ListSizeDigits));
			
			Debug.Log("Staging Stack Size: " + stagingStackSize);
			var stagedStates = new List<PlayStateNode>(stagingStackSize);

			// For an in-progress SideJobs game, the loaded current state becomes the first staged
			// entry and a new SetupWintersWrath becomes current, so the saved staged entries come
			// after it in the list.
			if(Session.Instance.GameState.BookId == BookId.SideJobs && Session.Instance.GameState.InProgress)
			{
				stagedStates.Add(sequencer.CurrentState);
				sequencer.CurrentState = new SetupWintersWrath() {Sequencer = sequencer};
			}
			
			for(int i = 0; i < stagingStackSize; i++)
			{
				PlayStateNode objectToAdd = ExtractPlayState(data, ref pos);
				objectToAdd.Sequencer = sequencer;
				stagedStates.Add(objectToAdd);
			}
			sequencer.SetStagedStates(stagedStates);

			int sequenceSize = int.Parse(ExtractString(data, ref pos, ListSizeDigits));
			Debug.Log("Sequence Size: " + sequenceSize);
			var sequenceStates = new List<PlayStateNode>(sequenceSize);
			for(int i = 0; i < sequenceSize; i++)
			{
				PlayStateNode objectToAdd = ExtractPlayState(data, ref pos);
				objectToAdd.Sequencer = sequencer;
				sequenceStates.Add(objectToAdd);
			}
			sequencer.SetSequenceStates(sequenceStates);
		}

		private static void AppendPlayState(PlayStateNode node)
		{
			var serialized = JsonUtility.ToJson(node);
			var nodeType = node.GetType().ToString();
			// Retains only what's after the last period, or in other words just the type of the state in question (No fully qualified classNames)
			nodeType = nodeType.Substring(nodeType.LastIndexOf('.') + 1);

			// Each record is a two-digit name length, the name, a three-digit body length, then
			// the body, so type Foo with body {} gives "03Foo002{}".
			_buffer.Append(nodeType.Length.ToString(StateNameLengthFormat));
			_buffer.Append(nodeType);
			_buffer.Append(serialized.Length.ToString(StateBodyLengthFormat));
			_buffer.Append(serialized);
		}

		private static PlayStateNode ExtractPlayState(string data, ref int pos)
		{
			int nodeNameSize = ExtractLength(data, ref pos, StateNameLengthDigits);
			// Only the short name was stored, so the namespace is added back here; classes outside
			// MIMELIO.Flow.PlayState are not found this way.
			var nodeName = "MIMELIO.Flow.PlayState." + ExtractString(data, ref pos, nodeNameSize);
			int nodeSize = ExtractLength(data, ref pos, StateBodyLengthDigits);
			var nodeType = System.Type.GetType(nodeName);
			var nodeJson = ExtractString(data, ref pos, nodeSize);

			Debug.Log("NAME: " + nodeName);
			Debug.Log("BODY: " + nodeJson);

			return JsonUtility.FromJson(nodeJson, nodeType) as PlayStateNode;
		}

		// A length is written with at least its digits, and with more when it is longer; what follows it never starts with a digit.
		private static int ExtractLength(string data, ref int pos, int digits)
		{
			// With a body of 1234 characters and a digit count of 3, the prefix "1234" has a digit
			// at pos+3, so the count grows to 4 and stops at the following '{'.
			while (pos + digits < data.Length && char.IsDigit(data[pos + digits]))
			{
				digits++;
			}
			return int.Parse(ExtractString(data, ref pos, digits));
		}

		private static string ExtractString(string data, ref int pos, int length)
		{
			// Substring throws if fewer than length characters remain after pos.
			var result = data.Substring(pos, length);
			pos = pos + length;
			return result;
		}

		internal static void DeleteFile(string savePath)
		{
			// File.Delete does not throw when the file is already absent.
			File.Delete(savePath);
		}
	}
}
