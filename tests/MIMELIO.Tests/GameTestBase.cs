using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Billing;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Expansions;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using UnityEngine;
using Xunit;

namespace MIMELIO.Tests
{
	// Each test starts the game as the program does: Bootstrap, the Core scene, the start menu; with its own data folder.
	public abstract class GameTestBase : IDisposable
	{
		protected readonly string _dataPath = Path.Combine(Path.GetTempPath(), "mimelio-tests-" + Guid.NewGuid().ToString("N"));

		protected GameTestBase()
		{
			Directory.CreateDirectory(_dataPath);
			Environment.SetEnvironmentVariable("MIMELIO_DATA_PATH", _dataPath);
			StoreStandIn.ResetForTest();
			EngineLoop.Reset();
			FreshProgram();
		}

		// A fresh program: the purchase manager and the achievements read their files from this data folder when first used;
		// the last Core scene's audio manager was destroyed, and the next one takes its place as at a program's start.
		protected static void FreshProgram()
		{
			typeof(PurchaseManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(Achievements).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(AudioManager).GetField("_applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			StoreStandIn.ResetForTest();
			Directory.Delete(_dataPath, true);
		}

		protected static Dictionary<string, int> PlaySoloToFirstTurn(Turn firstTurn)
		{
			if (AppManager.Instance == null)
			{
				Assert.True(Program.StartCore());
			}
			Session session = Program.StartSoloGame(BookId.StormFront, CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter);
			Assert.True(Program.RunUntilState<PreGamePlanning>(session));
			session.Bridge.BroadcastMessage(new FirstTurn(firstTurn));
			Assert.True(Program.RunUntilState<PlayerTurn>(session));

			return Table(session.GameState);
		}

		protected static Dictionary<string, int> Table(GameState state)
		{
			var table = new Dictionary<string, int>();
			for (int row = 0; row < 2; row++)
			{
				for (int i = 0; i < 6; i++)
				{
					TargetState target = state.GetTargetState(row, i);
					table["row" + row + "/" + i] = target == null ? -1 : target.CardId;
				}
			}
			table["fate"] = state.AvailableFate;
			return table;
		}
	}
}
