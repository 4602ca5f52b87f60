using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Billing;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Expansions;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIMELIO.Tests
{
	// Each test starts the game as the program does: Bootstrap, the Core scene, the start menu.
	public class GameTests : GameTestBase
	{
		[Fact]
		public void StartReachesTheStartMenuWithOptionsStringsAndOnlyTheFreeDecks()
		{
			Assert.True(Program.StartCore());
			Assert.Equal(GameScreen.Id.StartMenu, ScreenWrangler.Instance.ActiveScreen);
			// The data folder starts empty for each test, so this file must have been written
			// during StartCore.
			Assert.True(File.Exists(Path.Combine(_dataPath, "options.json")));
			Assert.Equal("Storm Front", LocalizationManager.GetString(StringDomain.BookDeck, "SF-Title"));
			// A key that is missing from a domain gives this marker string, not null and not an
			// exception.
			Assert.Equal("[*-???-*]", LocalizationManager.GetString(StringDomain.UI, "no such key"));

			bool[] permitted = AppManager.Instance.LocalCharacterPermissions;
			// A slot is permitted exactly when its deck exists, is enabled and is sold in the base
			// product, so a null entry in CharacterDecks must come out false.
			for (int i = 0; i < StaticData.CharacterDecks.Length; i++)
			{
				CharacterDeck deck = StaticData.CharacterDecks[i];
				bool free = deck != null && deck.Enabled && deck.Products.Contains(Product.Id.MIMELIO);
				Assert.Equal(free, permitted[i]);
			}
			// Both values must occur, so the test fails if every deck were locked or if every deck
			// were free.
			Assert.Contains(true, permitted);
			Assert.Contains(false, permitted);
		}

		[Fact]
		public void OptionsSavedAreLoadedAndAppliedAtTheNextStart()
		{
			var saved = new Options { MusicVolume = 0.25f, SoundOn = false };
			// The file is written before StartCore, so the startup load has to pick these values
			// up.
			File.WriteAllText(Path.Combine(_dataPath, "options.json"), JsonUtility.ToJson(saved));

			Assert.True(Program.StartCore());
			Assert.Equal(0.25f, AppManager.Instance.Options.MusicVolume);
			Assert.False(AppManager.Instance.Options.SoundOn);

			// A change to the live Options object must reach the file through SaveOptions; reading
			// the file into a fresh Options checks what is on disk, not what is in memory.
			AppManager.Instance.Options.EffectVolume = 0.125f;
			AppManager.Instance.SaveOptions();
			var reread = new Options();
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(_dataPath, "options.json")), reread);
			Assert.Equal(0.125f, reread.EffectVolume);
		}

		[Fact]
		public void PurchasesGoUnpaidAndLeaveExpansionDecksLocked()
		{
			Assert.True(Program.StartCore());
			string failed = null;
			PurchaseManager.Instance.PurchaseFailed.AddListener((id, reason) => failed = reason);
			// The asserts follow with no tick, so the failure must be reported within this call.
			PurchaseManager.Instance.StartPurchase(Product.GetTagForId(Product.Id.Exp1));

			Assert.Equal(StoreStandIn.UnpaidReason, failed);
			Assert.False(PurchaseManager.Instance.OwnsProduct(Product.Id.Exp1));
			// The base product is authorized without any purchase, while the expansion stays
			// locked.
			Assert.True(AppManager.Instance.IsAuthorized(new[] { Product.Id.MIMELIO }));
			Assert.False(AppManager.Instance.IsAuthorized(new[] { Product.Id.Exp1 }));

			// GrantForTest makes the store report the expansion as owned, and IsAuthorized sees it
			// at once, with no restart or tick.
			StoreStandIn.GrantForTest(Product.GetTagForId(Product.Id.Exp1));
			Assert.True(AppManager.Instance.IsAuthorized(new[] { Product.Id.Exp1 }));
		}

		[Fact]
		public void SoloGameDealsBothRowsAndHandsThenHandsTheFirstTurnToTheChosenCharacter()
		{
			// Turn(0, 2) names player 0 and that player's character index 2; the asserts read
			// these back as ActivePlayerIdx and ActiveCharacterIdx.
			Dictionary<string, int> first = PlaySoloToFirstTurn(new Turn(0, 2));
			GameState state = Session.Instance.GameState;

			Assert.Equal(0, state.ActivePlayerIdx);
			Assert.Equal(2, state.ActiveCharacterIdx);
			// Table maps two rows of six slots to card ids, with -1 for an empty slot, plus a fate
			// entry; all 12 slots must hold a card.
			Assert.Equal(12, first.Count(entry => entry.Key.StartsWith("row") && entry.Value >= 0));
			foreach (Character character in state.Players[0].Characters)
			{
				Assert.NotEmpty(character.Hand);
				// No card may appear twice in one character's hand.
				Assert.Equal(character.Hand.Count, character.Hand.Distinct().Count());
			}

			// The same seed lays the same table.
			AppManager.Instance.DestroySession();
			// After DestroySession a second game from the same start must give an equal
			// dictionary, covering every slot's card and the fate.
			Assert.Equal(first, PlaySoloToFirstTurn(new Turn(0, 2)));
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void PassingCostsOneFateAndHandsTheTurnToTheNextInTurnOrder()
		{
			// Character 1 of player 0 goes first, so the Passed below comes from the active
			// character.
			PlaySoloToFirstTurn(new Turn(0, 1));
			Session session = Session.Instance;
			GameState state = session.GameState;
			int fate = state.AvailableFate;
			int turnIdx = state.TurnIdx;
			// The expected next turn wraps to the start of TurnOrder. For example, with 4 entries,
			// index 3 is followed by index 0.
			Turn next = state.TurnOrder[(turnIdx + 1) % state.TurnOrder.Count];

			session.Bridge.BroadcastMessage(new Passed(state.GetCharacterId(0, 1)));
			// Each frame also calls session.Update. The wait ends only when the turn index has
			// changed and PlayerTurn is current again.
			Assert.True(EngineLoop.RunUntil(() => { session.Update(); return state.TurnIdx != turnIdx && PlaySequencer.Instance.CurrentState is PlayerTurn; }, 6000) > 0);

			// The pass costs exactly one fate.
			Assert.Equal(fate - 1, state.AvailableFate);
			Assert.Equal((turnIdx + 1) % state.TurnOrder.Count, state.TurnIdx);
			Assert.Equal(next.CharacterIdx, state.ActiveCharacterIdx);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void AGameSavedAtItsFirstTurnResumesWithTheSameTableAndIsDeleted()
		{
			Dictionary<string, int> table = PlaySoloToFirstTurn(new Turn(0, 0));
			// A save must exist before the game can be resumed from it.
			AppManager.Instance.SaveGame();
			Assert.True(AppManager.Instance.SaveExists);

			AppManager.Instance.ResumeGame(GameToLoad.Resume);
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play, 2000) >= 0);
			// The resumed session must hold the same card in every slot and the same fate as when
			// the game was saved.
			Assert.Equal(table, Table(Session.Instance.GameState));
			Assert.IsType<PlayerTurn>(PlaySequencer.Instance.CurrentState);

			AppManager.Instance.DeleteGame();
			Assert.False(AppManager.Instance.SaveExists);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void AMoveLeftPendingWhenTheGameIsSavedResumesForTheSameCard()
		{
			Dictionary<string, int> table = PlaySoloToFirstTurn(new Turn(0, 0));
			// This is the card in row 0, slot 1; the CardMoved below from Upper slot 1 to slot 0
			// expects this card to land there.
			int card = table["row0/1"];
			// A special that moves a card when its own leaves the table (Soulfire, Shiro's sacrifice) stages the move;
			// the pass ends the turn and the move waits for the player's pick when the app pauses and saves the game.
			PlaySequencer.Instance.StageState(new MoveCard(card, 3, false));
			Session.Instance.Bridge.BroadcastMessage(new Passed(Session.Instance.GameState.ActiveCharacterId));
			// The game is saved only once MoveCard is the current state, so the move is what the
			// save holds as pending.
			Assert.True(Program.RunUntilState<MoveCard>(Session.Instance));
			AppManager.Instance.SaveGame();

			AppManager.Instance.ResumeGame(GameToLoad.Resume);
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play, 2000) >= 0);
			Session session = Session.Instance;
			// StartResumedGame does what the play screen does to start the session, which the
			// asserts below need.
			StartResumedGame(session);

			Assert.IsType<MoveCard>(PlaySequencer.Instance.CurrentState);
			// Re-entering the pending move queues exactly one PromptMoveCard, which carries the
			// staged card and the range of 3 from before the save.
			var prompt = ViewSequencer.Instance.CurrentQueue.OfType<Flow.ViewState.PromptMoveCard>().Single();
			Assert.Equal(card, Program.Get<int>(prompt, "_cardId"));
			Assert.Equal(3, Program.Get<int>(prompt, "_range"));
			// Send ticks until a play state waits again; by then the card must sit in upper slot
			// 0.
			Send(session, new CardMoved(TargetRow.Upper, 1, 0));
			Assert.Equal(card, session.GameState.GetTargetState(TargetRow.Upper, 0).CardId);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void TheTutorialShowdownLoadsItsSavedGameWhichWaitsForTheRollsThatWinIt()
		{
			Assert.True(Program.StartCore());
			// TutShowdown loads the tutorial's own saved game instead of the player's save.
			AppManager.Instance.ResumeGame(GameToLoad.TutShowdown);
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.Play, 2000) >= 0);

			Session session = Session.Instance;
			GameState state = session.GameState;
			Assert.True(state.IsTutorial);
			Assert.True(state.InProgress);
			Assert.Equal(BookId.StormFront, state.BookId);

			// Started as the dialog's Ready button sends it, the showdown then waits for a roll against each foe
			// left, and the rolls win it.
			StartResumedGame(session);
			Assert.True(Program.RunUntilState<PlayerTurn>(session));
			Send(session, new StartShowdown());
			// A roll is sent against each of the two foes while RunShowdown is current and the
			// game is still in progress; the second roll ends the game.
			foreach (int foe in new[] { 8, 9 })
			{
				Assert.IsType<RunShowdown>(PlaySequencer.Instance.CurrentState);
				Assert.True(state.InProgress);
				Send(session, new ShowdownRoll(foe, 0));
			}
			// The game is won: InProgress is false and exactly one transition to the victory
			// screen is queued.
			Assert.False(state.InProgress);
			Assert.Single(ViewSequencer.Instance.CurrentQueue.OfType<Flow.ViewState.TransitionToVictoryScreen>());
			Assert.Empty(EngineLoop.Exceptions);
		}

		// The play screen starts the resumed game, with the table's counters that recovery sets (its view states are not run here).
		private static void StartResumedGame(Session session)
		{
			// Widget makes each counter a child text and puts it in the Table's serialized field
			// of that name; all other fields of Table stay unset.
			var table = new GameObject("Table", typeof(RectTransform)).AddComponent<Table>();
			Widget<TMPro.TextMeshProUGUI>(table, "_solvedCaseCounter");
			Widget<TMPro.TextMeshProUGUI>(table, "_defeatedFoeCounter");
			// A new ViewSequencer must exist before StartGame queues its view states, since the
			// test reads the prompts from ViewSequencer.Instance.
			new ViewSequencer();
			session.StartGame();
		}
	}
}
