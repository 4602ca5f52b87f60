/*
 * Checks three separate parts of the core, each test starting the core itself. Every Side Jobs
 * showdown that ownership enables can be drawn by some seed, GameLog passes each logged line to a
 * listener, and a product cache record written before startup grants no ownership.
 * StartSoloSideJobs repeats the setup and play screens' steps with a fixed seed and returns the
 * state at PreGamePlanning.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Expansions;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using Xunit;

namespace MIMELIO.Tests
{
	// The side-jobs showdown draw, the game log's live lines and owned products.
	public class SideJobsLogAndStoreTests : GameTestBase
	{
		[Fact]
		public void EveryEnabledSideJobsShowdownCanBeDrawn()
		{
			Assert.True(Program.StartCore());
			// A SortedSet keeps the drawn indices ascending and free of duplicates, matching the
			// ascending array of enabled indices for Assert.Equal.
			var drawn = new SortedSet<int>();
			int[] enabled = null;
			// Seeds that draw showdowns 0, 1 and 2, the last of the three free ones.
			foreach (int seed in new[] { 1, 6, 2 })
			{
				GameState state = StartSoloSideJobs(seed);
				enabled = state.SideJobsOptions.Showdowns;
				drawn.Add(state.ShowdownIdx);
				// The session is destroyed so that the next seed starts a new one.
				AppManager.Instance.DestroySession();
			}
			Assert.Equal(enabled, drawn);
		}

		[Fact]
		public void LinesLoggedWhileAListenerIsAttachedArriveFormatted()
		{
			Assert.True(Program.StartCore());
			var lines = new List<string>();
			// The listener is attached before play, so every line the game log keeps must also
			// reach it.
			GameLog.Instance.OnLogMessage.AddListener(lines.Add);
			PlaySoloToFirstTurn(new Turn(0, 0));

			Assert.NotEmpty(lines);
			Assert.Equal(GameLog.Instance.Messages, lines);
		}

		[Fact]
		public void AHandWrittenCacheRecordLeavesTheExpansionUnownedAndItsDecksLocked()
		{
			string record = "{\"T\":0,\"P\":[{\"i\":\"Exp1\",\"r\":\"forged\",\"t\":99999999}]}";
			// The record is written to the product cache file before StartCore, so startup reads
			// it.
			File.WriteAllBytes(Path.Combine(_dataPath, "pr"), ProductStatusCache.Obfuscate(record));
			Assert.True(Program.StartCore());

			Assert.False(PurchaseManager.Instance.OwnsProduct(Product.Id.Exp1));
			Assert.False(AppManager.Instance.LocalCharacterPermissions[(int)CharacterId.ThomasRaith]);
			Assert.False(AppManager.Instance.IsAuthorized(StaticData.BookDecks[(int)BookId.BloodRites].Products));
		}

		// What the setup screen and the play screen do for a solo Side Jobs game, with the seed given.
		private static GameState StartSoloSideJobs(int seed)
		{
			SetupOptions setup = AppManager.Instance.Options.SetupOptions;
			setup.GameType = GameType.Solitaire;
			setup.BookId = BookId.SideJobs;
			setup.Characters = new[] { CharacterId.KarrinMurphy, CharacterId.MichaelCarpenter };
			Session session = AppManager.Instance.CreateSession();
			session.InitializeGameState();
			BookDeck deck = StaticData.BookDecks[(int)BookId.SideJobs];
			// Only the cards and showdown indices that owned products authorize are enabled.
			session.GameState.SideJobsOptions.Cards = deck.Cards.Where(c => AppManager.Instance.IsAuthorized(c.Products)).Select(c => c.Id).ToArray();
			session.GameState.SideJobsOptions.Showdowns = Enumerable.Range(0, deck.Showdowns.Length).Where(i => AppManager.Instance.IsAuthorized(deck.Showdowns[i].Products)).ToArray();
			session.GameState.Seed = seed;
			session.InitializeSolitaireHost();
			new ViewSequencer();
			session.StartGame();
			Assert.True(Program.RunUntilState<PreGamePlanning>(session));
			return session.GameState;
		}
	}
}
