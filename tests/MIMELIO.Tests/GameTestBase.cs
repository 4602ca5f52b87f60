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
using UnityEngine.SceneManagement;
using Xunit;
using static MIMELIO.Example.Program;

namespace MIMELIO.Tests
{
	// Each test starts the game as the program does: Bootstrap, the Core scene, the start menu; with its own data folder.
	public abstract class GameTestBase : IDisposable
	{
		/// <summary>
		/// A fresh folder for each test, so options, saves and purchases written by one test are
		/// never read by another.
		/// </summary>
		protected readonly string _dataPath = Path.Combine(Path.GetTempPath(), "mimelio-tests-" + Guid.NewGuid().ToString("N"));

		protected GameTestBase()
		{
			Directory.CreateDirectory(_dataPath);
			// This variable, like the static singletons reset below, is shared by the whole
			// process, which is why this assembly runs its tests one at a time.
			Environment.SetEnvironmentVariable("MIMELIO_DATA_PATH", _dataPath);
			StoreStandIn.ResetForTest();
			EngineLoop.Reset();
			FreshProgram();
		}

		// A fresh program: the purchase manager and the achievements read their files from this data folder when first used;
		// the last Core scene's audio manager was destroyed, and the next one takes its place as at a program's start.
		protected static void FreshProgram()
		{
			// These are private fields found by name at run time, so renaming one breaks every
			// test here without a compile error.
			typeof(PurchaseManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(Achievements).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(AudioManager).GetField("_applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			StoreStandIn.ResetForTest();
			// Recursive delete removes whatever the test wrote; it throws if the folder no longer
			// exists.
			Directory.Delete(_dataPath, true);
		}

		protected static Dictionary<string, int> PlaySoloToFirstTurn(Turn firstTurn)
		{
			// A test that plays twice keeps the running app, so the Core scene starts only once
			// per test.
			if (AppManager.Instance == null)
			{
				Assert.True(Program.StartCore());
			}
			Session session = Program.StartSoloGame(BookId.StormFront, CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter);
			Assert.True(Program.RunUntilState<PreGamePlanning>(session));
			// Pre-game planning waits for this choice, as it would from the table.
			session.Bridge.BroadcastMessage(new FirstTurn(firstTurn));
			Assert.True(Program.RunUntilState<PlayerTurn>(session));

			return Table(session.GameState);
		}

		// Sends a payload as the table does and runs the session until a play state waits for the next one.
		protected static void Send(Session session, IPayload payload)
		{
			session.Bridge.BroadcastMessage(payload);
			// The run is capped at 600; a negative result means the cap was reached and the test
			// fails.
			Assert.True(EngineLoop.RunUntil(() =>
			{
				session.Update();
				// A game that has ended also stops the run, so the payload that ends it does not
				// wait out the cap.
				return PlaySequencer.Instance.CurrentState is PlayerTurn or BeerAtMacs or UseTalentWizardPi or RunShowdown || !session.GameState.InProgress;
			}, 600) >= 0);
		}

		protected static Dictionary<string, int> Table(GameState state)
		{
			var table = new Dictionary<string, int>();
			// Two rows of six targets give 12 keys, plus "fate" for 13 in all; an empty target
			// reads as -1.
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

		// Builds the screen's content when its scene loads, on an inactive root that is then woken as a loaded scene is.
		protected static void OnSceneLoad(GameScreen.Id screen, Action<GameObject> build)
		{
			// The earlier builder runs first, so hooks added by earlier calls still fire; each
			// call adds one more layer.
			Action<Scene, LoadSceneMode> before = SceneManager.BuildScene;
			SceneManager.BuildScene = (scene, mode) =>
			{
				before(scene, mode);
				if (scene.name == GameScreen.GetName(screen))
				{
					var root = new GameObject(scene.name, typeof(RectTransform));
					root.SetActive(false);
					build(root);
					root.SetActive(true);
				}
			};
		}

		// A widget on a child of the owner, set in the owner's serialized field (if named; the child itself for a GameObject
		// field) as the scene file wires it.
		protected static T Widget<T>(Component owner, string field) where T : Component
		{
			var go = new GameObject(field ?? typeof(T).Name, typeof(RectTransform));
			go.transform.SetParent(owner.transform, false);
			// The new object may already carry T (it always has a RectTransform), so the existing
			// one is reused rather than added twice.
			T widget = go.GetComponent<T>() ?? go.AddComponent<T>();
			if (field != null)
			{
				Set(owner, field, Field(owner, field).FieldType == typeof(GameObject) ? (object)go : widget);
			}
			return widget;
		}
	}
}
