/*
 * Drives the start menu's screens end to end. Each test builds a screen's manager and the widgets
 * its handlers reach, calls the handlers, and pumps EngineLoop until the expected screen or play
 * state appears. Each test registers a scene's builder with OnSceneLoad before fading or pressing
 * through to that screen. OpenSetupScreen is the shared way in, and it returns only once the deck
 * display shows the book's title. Several tests end by asserting that EngineLoop.Exceptions is
 * empty, so a handler that threw during the pumped frames fails the test even when the screen was
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Example;
using MIMELIO.Expansions;
using MIMELIO.Flow;
using MIMELIO.Flow.PlayState;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using MIMELIO.View;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MIMELIO.Example.Program;

namespace MIMELIO.Tests
{
	// The screens' jobs from the start menu: each screen's component made as its scene holds it, with the widgets its handlers touch.
	public class ScreenJobTests : GameTestBase
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this constructor starts the core before
		/// every test, and the assert stops the test at once if startup fails.
		/// </summary>
		public ScreenJobTests()
		{
			Assert.True(Program.StartCore());
		}

		[Fact]
		public void SetupStartReachesThePlayScreenWhoseAssetsStartTheGame()
		{
			// Only the options-button field is filled on the play screen's manager; the asserts
			// below show that this is enough for the sequencer to reach PreGamePlanning.
			OnSceneLoad(GameScreen.Id.Play, root => Widget<RectTransform>(root.AddComponent<PlayScreenManager>(), "_optionsButton"));
			// Nothing is changed on the setup screen before Onward, so the assets loaded
			// afterwards are the StormFront book and three character bundles.
			OpenSetupScreen().OnOnwardButton();

			// RunUntil must give a non-negative result within its bound of 600; any other result
			// means the state was never reached.
			Assert.True(EngineLoop.RunUntil(() => PlaySequencer.Instance?.CurrentState is PreGamePlanning, 600) >= 0);
			Assert.Equal(GameScreen.Id.Play, ScreenWrangler.Instance.ActiveScreen);
			Assert.Contains(BookId.StormFront, AssetBundleWrangler.Instance.BookAssets.Keys);
			Assert.Equal(3, AssetBundleWrangler.Instance.CharacterAssets.Count);
		}

		[Fact]
		public void AClearedPortOnTheSetupScreenKeepsTheLastPortAndLeavesTheOtherFieldsAndOnwardWorking()
		{
			SetupGameScreen.ScreenManager setup = OpenSetupScreen();
			NetworkGameOptions network = AppManager.Instance.Options.NetworkGameOptions;
			// The port is read before any edit so it can be compared after Onward has run.
			int port = network.HostedGamePort;
			setup.OnGameTypeChange((int)GameType.Lan);
			// Each edit sets a field's text and then calls the matching handler, the pair of steps
			// a player's typing would cause.
			Get<TMP_InputField>(setup, "_gamePortInput").text = "";
			setup.OnHostedPortChange();
			Get<TMP_InputField>(setup, "_gameNameInput").text = "Storm party";
			setup.OnGameNameChange();
			// The name handler writes straight into the same NetworkGameOptions object that was
			// read through AppManager above.
			Assert.Equal("Storm party", network.HostedGameName);

			setup.OnOnwardButton();
			// The emptied port field leaves the port read before the edit in place, even after
			// Onward.
			Assert.Equal(port, network.HostedGamePort);
			// For a Lan game, Onward leads to the direct online staging screen instead of to play.
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.StagingOnlineDirect, 600) >= 0);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void AHotseatGameOfThreeDealsTheRandomSeatAndEachPassHandsTheTurnAndTheDeviceOn()
		{
			// The scene builder assigns this, so the test can call the staging handlers once the
			// screen is up.
			HotseatScreen.ScreenManager staging = null;
			OnSceneLoad(GameScreen.Id.StagingHotseat, root =>
			{
				staging = root.AddComponent<HotseatScreen.ScreenManager>();
				// Five rows, five character buttons and two second-character buttons are made,
				// matching the five-player maximum that OpenSetupScreen gives the setup slider.
				Set(staging, "_playerRows", Enumerable.Range(0, 5).Select(i => Widget<RectTransform>(staging, null).gameObject).ToArray());
				// Each seat button gets its own portrait image and name label, so every seat has
				// the widgets its fields name.
				Func<int, EditCharacterButton> seat = i =>
				{
					EditCharacterButton button = Widget<EditCharacterButton>(staging, null);
					Widget<Image>(button, "_portraitImage");
					Widget<TextMeshProUGUI>(button, "_nameLabel");
					return button;
				};
				Set(staging, "_playerCharacterToggles", Enumerable.Range(0, 5).Select(seat).ToArray());
				Set(staging, "_secondCharacterToggles", Enumerable.Range(0, 2).Select(seat).ToArray());
				// The pick list needs an item parent and a Random option with its own toggle,
				// image and label.
				CharacterPickList picks = Widget<CharacterPickList>(staging, "_characterPickList");
				Widget<RectTransform>(picks, "_itemParent");
				CharacterPickListItem random = Widget<CharacterPickListItem>(picks, "_randomOption");
				Widget<Toggle>(random, "_toggle");
				Widget<Image>(random, "_portraitImage");
				Widget<TextMeshProUGUI>(random, "_nameLabel");
				// The template's Toggle and Label are set through its own members, and the variant
				// section's Content is a separate RectTransform under the staging root.
				ToggleWithLabel template = Widget<ToggleWithLabel>(staging, "_variantToggleTemplate");
				template.Toggle = Widget<Toggle>(template, null);
				template.Label = Widget<LocalizedText>(template, null);
				Widget<RectTransform>(staging, "_variantSection");
				Widget<CharacterVariantSection>(staging, "_variantToggles").Content = Widget<RectTransform>(staging, null);
				Widget<Button>(staging, "_forwardButton");
			});
			// The play screen's table and its view states are not built here.
			OnSceneLoad(GameScreen.Id.Play, root => Widget<RectTransform>(root.AddComponent<PlayScreenManager>(), "_optionsButton"));

			// Hot seat for three: Harry and Karrin picked, the third seat left Random.
			SetupGameScreen.ScreenManager setup = OpenSetupScreen();
			// Hotseat is chosen first, and OnNumberOfPlayersChange is called after the slider's
			// value is set so that the handler reads 3.
			setup.OnGameTypeChange((int)GameType.Hotseat);
			Get<Slider>(setup, "_playerCountSlider").value = 3;
			setup.OnNumberOfPlayersChange();
			setup.OnOnwardButton();
			// The wait needs both the builder to have run and the fade to have finished, so the
			// handlers below act on a settled screen.
			Assert.True(EngineLoop.RunUntil(() => staging != null && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			// OnSlotChange picks the seat by its first argument, and the following
			// OnCharacterSelectionChange fills that seat: seat 0 takes HarryDresden and seat 1
			// KarrinMurphy.
			staging.OnSlotChange(0, 0);
			staging.OnCharacterSelectionChange(CharacterId.HarryDresden);
			staging.OnSlotChange(1, 0);
			staging.OnCharacterSelectionChange(CharacterId.KarrinMurphy);
			// Forward is already enabled with only two seats chosen, so a seat left on Random does
			// not block the start.
			Assert.True(Get<Button>(staging, "_forwardButton").interactable);
			staging.OnForward();

			Assert.True(EngineLoop.RunUntil(() => PlaySequencer.Instance?.CurrentState is PreGamePlanning, 600) >= 0);
			Session session = Session.Instance;
			GameState state = session.GameState;
			Assert.Equal(GameType.Hotseat, state.GameType);
			Assert.Equal(3, state.Players.Length);
			// The Random seat's character is checked against a set of three, so whichever of them
			// is dealt passes.
			Assert.Contains(state.GetCharacterId(2, 0), new[] { CharacterId.MichaelCarpenter, CharacterId.SusanRodriguez, CharacterId.BillyAndGeorgia });

			// Karrin goes first, as Table.FirstTurnSelected sends it; each pass is sent for the device's character, as PassConfirmDialog does.
			session.Bridge.BroadcastMessage(new FirstTurn(new Turn(1, 0)));
			// Turn(1, 0) names player index 1, so the first PlayerTurn must put the device in that
			// player's hands.
			Assert.True(EngineLoop.RunUntil(() => PlaySequencer.Instance.CurrentState is PlayerTurn, 600) >= 0);
			Assert.Equal(1, session.CurrentLocalPlayerIdx);
			// Three passes are checked, and each compares against the entry after the current one
			// in TurnOrder.
			for (int pass = 0; pass < 3; pass++)
			{
				int fate = state.AvailableFate;
				int turnIdx = state.TurnIdx;
				// The modulo wraps the expected turn: with TurnIdx 2 and three entries, (2 + 1) %
				// 3 picks entry 0.
				Turn next = state.TurnOrder[(turnIdx + 1) % state.TurnOrder.Count];
				session.Bridge.BroadcastMessage(new Passed(session.CurrentLocalCharacterId));
				// The wait needs both a changed TurnIdx and a return to PlayerTurn, so the checks
				// below see the turn fully handed over.
				Assert.True(EngineLoop.RunUntil(() => state.TurnIdx != turnIdx && PlaySequencer.Instance.CurrentState is PlayerTurn, 600) >= 0);

				// Each pass lowers AvailableFate by exactly one, and the active player and the
				// local player both become the next turn's player.
				Assert.Equal(fate - 1, state.AvailableFate);
				Assert.Equal(next.PlayerIdx, state.ActivePlayerIdx);
				Assert.Equal(next.PlayerIdx, session.CurrentLocalPlayerIdx);
			}
		}

		[Fact]
		public void CardBrowserShowsTheFirstDeckCardByCardWithTheirTitlesAndTheLastDeckPicked()
		{
			// The scene builder assigns both; total is the total-cards label that the first wait
			// polls.
			CardBrowserScreen.ScreenManager browser = null;
			TextMeshProUGUI total = null;
			OnSceneLoad(GameScreen.Id.CardBrowser, root =>
			{
				browser = root.AddComponent<CardBrowserScreen.ScreenManager>();
				// Only one DeckButton is made, under the character list grid, with the Toggle and
				// label it needs.
				CardBrowserScreen.DeckButton prototype = Widget<CardBrowserScreen.DeckButton>(Widget<GridLayoutGroup>(browser, "_characterList"), null);
				prototype.gameObject.AddComponent<Toggle>();
				Widget<TextMeshProUGUI>(prototype, "_label");
				Widget<GridLayoutGroup>(browser, "_bookList");
				foreach (string f in new[] { "_startButton", "_backButton", "_forwardButton", "_endButton" })
				{
					Widget<Button>(browser, f);
				}
				Widget<TextMeshProUGUI>(browser, "_currentCardLabel");
				total = Widget<TextMeshProUGUI>(browser, "_totalCardsLabel");
				CardStackView stack = Widget<CardStackView>(browser, "_cardStack");
				stack.gameObject.AddComponent<CanvasGroup>();
				Widget<RectTransform>(stack, "_shadow");
			});

			// The browser is reached by fading straight to it, and it opens on its first deck
			// without any selection.
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.CardBrowser);
			Assert.True(EngineLoop.RunUntil(() => total?.text == "15", 600) >= 0); // Harry's back, talent, stunt and 12 actions

			var titles = new List<string>();
			// Fourteen removals step through the fifteen cards. After each removal the stack's
			// second child is checked, and only an ActionCardView adds a title, so exactly twelve
			// titles must be gathered for the assert to hold.
			for (int i = 1; i < 15; i++)
			{
				browser.RemoveCard();
				if (Get<CardStackView>(browser, "_cardStack").transform.GetChild(1).GetComponent<ActionCardView>() is ActionCardView card)
				{
					titles.Add(Get<TextMeshProUGUI>(card, "_titleText").text);
				}
			}
			// The titles must match the localized keys HD-Card-0-Title through HD-Card-11-Title,
			// in that order.
			Assert.Equal(Enumerable.Range(0, 12).Select(i => LocalizationManager.GetString(StringDomain.CharDeck, "HD-Card-" + i + "-Title")), titles);
			// Besides the key-by-key match, one title is checked by its text, and the marker
			// string must be absent from all of them.
			Assert.Contains("Pyrofuego", titles);
			Assert.DoesNotContain("[*-???-*]", titles);

			// Murphy's deck is picked, then Michael's before hers has loaded: Michael's cards show, and only his bundle stays loaded.
			browser.OnButtonSelected(DeckType.Character, (int)CharacterId.KarrinMurphy);
			browser.OnButtonSelected(DeckType.Character, (int)CharacterId.MichaelCarpenter);
			// The expected count adds 3 to the deck's Cards, the same three extra cards that make
			// the first deck 12 + 3 = 15.
			string michaelsCount = (StaticData.CharacterDecks[(int)CharacterId.MichaelCarpenter].Cards.Length + 3).ToString();
			// Both conditions must hold at once: the label shows Michael's count, and the
			// character bundle dictionary holds only his key, so the earlier KarrinMurphy request
			// leaves no bundle loaded.
			Assert.True(EngineLoop.RunUntil(() => total.text == michaelsCount
				&& AssetBundleWrangler.Instance.CharacterAssets.Keys.SequenceEqual(new[] { CharacterId.MichaelCarpenter }), 600) >= 0);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void ShopListsTheExpansionsByNameAndGoesBack()
		{
			ShopScreen.ScreenManager shop = null;
			// Each entry's name label is collected as it is built, in PurchaseableProducts order,
			// so the labels that are visible can be read later.
			var names = new List<TextMeshProUGUI>();
			OnSceneLoad(GameScreen.Id.Shop, root =>
			{
				shop = root.AddComponent<ShopScreen.ScreenManager>();
				Widget<Image>(shop, "_purchaseOverlay");
				Widget<Button>(shop, "_leftButton");
				Widget<Button>(shop, "_rightButton");
				// One entry is built per purchasable product, with its string keys derived from
				// the product's Id.
				Set(shop, "_expansions", StaticData.PurchaseableProducts.Select(def =>
				{
					ShopScreen.ShopExpansionEntry entry = Widget<ShopScreen.ShopExpansionEntry>(shop, null);
					// InternalId is parsed into Product.Id to find the character and book decks
					// whose Products include it; null book deck slots are skipped.
					Product.Id product = Enum.Parse<Product.Id>(def.InternalId);
					CharacterDeck[] characters = StaticData.CharacterDecks.Where(d => d.Products.Contains(product)).ToArray();
					string[] books = StaticData.BookDecks.Where(d => d != null && d.Products.Contains(product)).Select(d => d.StringKey + "-Title").ToArray();
					// Keys are numbered from one: a def whose Id is 0 gets Expansion-1-Title,
					// Expansion-1-Name and so on.
					string n = "Expansion-" + ((int)def.Id + 1);
					entry.productId = def.Id;
					// Up to two books and two characters fill the entry. A missing one becomes an
					// empty key, and featuredCharacterId falls back to the enum's default when no
					// character deck lists the product.
					entry.info = new ShopScreen.ShopExpansionEntry.ExpansionInfo
					{
						numberText = n + "-Title", titleText = n + "-Name", descriptionHeader = n + "-Flavor-Title", descriptionFlavor = n + "-Flavor-Body",
						book1Title = books.ElementAtOrDefault(0) ?? "", book2Title = books.ElementAtOrDefault(1) ?? "",
						character1Title = characters.Select(d => d.StringKey + "-Name").FirstOrDefault() ?? "", character2Title = characters.Select(d => d.StringKey + "-Name").ElementAtOrDefault(1) ?? "",
						featuredCharacterId = characters.Select(d => d.Id).FirstOrDefault(),
					};
					foreach (string f in new[] { "coverTitle", "expansionNumberText", "expansionNameText", "descriptionHeader", "descriptionFlavor" })
					{
						Widget<LocalizedText>(entry, f);
					}
					// The character and book labels are switched to the deck string domains,
					// because their keys come from the decks' StringKeys.
					foreach (string f in new[] { "character1Title", "character2Title" })
					{
						Widget<LocalizedText>(entry, f).Domain = StringDomain.CharDeck;
					}
					Widget<LocalizedText>(entry, "book1Title").Domain = StringDomain.BookDeck;
					Widget<LocalizedText>(entry, "book2Title").Domain = StringDomain.BookDeck;
					// The TextMeshProUGUI on the name label is kept, since it is the component
					// whose text the test reads.
					names.Add(entry.expansionNameText.GetComponent<TextMeshProUGUI>());
					foreach (string f in new[] { "coverImage", "_unavailableOverlay", "_inProgressOverlay" })
					{
						Widget<Image>(entry, f);
					}
					Widget<TextMeshProUGUI>(entry, "priceField");
					Widget<Button>(entry, "buyButton");
					Widget<RectTransform>(entry, "_purchasedIndicator");
					return entry;
				}).ToArray());
			});

			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Shop);
			Assert.True(EngineLoop.RunUntil(() => shop != null && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			var shown = new List<string>();
			// Five steps read the visible names and then press right. Equality with five single
			// names means exactly one entry is active at each step, in that order.
			for (int i = 0; i < 5; i++)
			{
				shown.AddRange(names.Where(t => t.gameObject.activeInHierarchy).Select(t => t.text));
				shop.OnRightButton();
				// A tick after each press lets the page change before the next read.
				EngineLoop.Tick();
			}
			Assert.Equal(new[] { "Fan Favorites", "Helping Hands", "Wardens Attack", "Mouse and Variants", "Ra" }, shown);

			shop.BackButton();
			Assert.True(EngineLoop.RunUntil(() => ScreenWrangler.Instance.ActiveScreen == GameScreen.Id.StartMenu && !ScreenWrangler.Instance.TransitioningScreen, 600) >= 0);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void DefeatScreenCountsTheLostGameAndTheStatsShowIt()
		{
			// A solo game is played to its first turn with Turn(0, 0), so a session exists whose
			// state the defeat screen reports.
			PlaySoloToFirstTurn(new Turn(0, 0));
			TextMeshProUGUI foes = null;
			OnSceneLoad(GameScreen.Id.Defeat, root =>
			{
				DefeatScreen.ScreenManager defeat = root.AddComponent<DefeatScreen.ScreenManager>();
				Widget<RectTransform>(defeat, "_cardSlot");
				Set(defeat, "_portraits", Enumerable.Range(0, 3).Select(i => Widget<Image>(defeat, null)).ToArray());
				foes = Widget<TextMeshProUGUI>(defeat, "DefeatedFoesCounter");
				Widget<TextMeshProUGUI>(defeat, "SolvedCasesCounter");
			});

			// The defeat transition is started directly; the asserts below show that it loads the
			// Defeat scene and counts the loss.
			new Flow.ViewState.TransitionToDefeatScreen().Start();
			Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(foes?.text), 600) >= 0);
			// The counter must show the session's FoesRemaining as plain integer text.
			Assert.Equal(Session.Instance.GameState.FoesRemaining.ToString(), foes.text);
			// The loss adds one game to the StormFront book and one to KarrinMurphy's total, but
			// no victory.
			Assert.Equal(1, Achievements.Instance.BookTotal(BookId.StormFront));
			Assert.Equal(0, Achievements.Instance.BookVictories(BookId.StormFront));
			Assert.Equal(1, Achievements.Instance.CharacterTotal(CharacterId.KarrinMurphy));

			// The stats object starts inactive, so Unity holds back its StatsDisplay's Awake and
			// OnEnable until every field below is filled.
			var stats = new GameObject("Stats", typeof(RectTransform));
			stats.SetActive(false);
			StatsDisplay display = stats.AddComponent<StatsDisplay>();
			Widget<ScrollRect>(display, "_bookList").content = Widget<RectTransform>(display, null);
			Widget<ScrollRect>(display, "_characterList").content = Widget<RectTransform>(display, null);
			BookDeckStats bookRow = Widget<BookDeckStats>(display, "_bookStatsTemplate");
			CharacterStats characterRow = Widget<CharacterStats>(display, "_characterStatsTemplate");
			// Both templates are deactivated and get victory and total labels.
			// GetComponentsInChildren skips inactive objects by default, so the wait below can
			// only find an active row, never the template.
			foreach (Component row in new Component[] { bookRow, characterRow })
			{
				row.gameObject.SetActive(false);
				Widget<TextMeshProUGUI>(row, "_victoryCount");
				Widget<TextMeshProUGUI>(row, "_totalCount");
			}
			Widget<Image>(bookRow, "_bookImage");
			Widget<LocalizedText>(bookRow, "_bookText").Domain = StringDomain.BookDeck;
			Widget<Image>(characterRow, "_portrait");
			Widget<LocalizedText>(characterRow, "_name").Domain = StringDomain.CharDeck;
			// Activating the object now runs the display's setup with all its fields in place.
			stats.SetActive(true);
			BookDeckStats storm = null;
			// The assignment inside the lambda keeps the StormFront row found on the frame where
			// the wait ends.
			Assert.True(EngineLoop.RunUntil(() => (storm = display.GetComponentsInChildren<BookDeckStats>().FirstOrDefault(r => r.BookId == BookId.StormFront)) != null, 600) >= 0);
			Assert.Equal("Storm Front", Get<LocalizedText>(storm, "_bookText").GetComponent<TextMeshProUGUI>().text);
			// The row's total reads 1, matching the single defeat just counted.
			Assert.Equal("1", Get<TextMeshProUGUI>(storm, "_totalCount").text);
			Assert.Empty(EngineLoop.Exceptions);
		}

		// The setup screen as its scene holds it, with the widgets its handlers touch, open once the book's art is shown.
		private static SetupGameScreen.ScreenManager OpenSetupScreen()
		{
			SetupGameScreen.ScreenManager setup = null;
			// book is the deck display's title label, and the wait ends once it reads the book's
			// title, meaning the screen has filled its deck display.
			TextMeshProUGUI book = null;
			OnSceneLoad(GameScreen.Id.SetupGame, root =>
			{
				setup = root.AddComponent<SetupGameScreen.ScreenManager>();
				foreach (string f in new[] { "_title", "_gameTypeInfoDisplay", "_difficultyDisplay", "_difficultyInfoDisplay", "_playerCountDisplay" })
				{
					Widget<TextMeshProUGUI>(setup, f);
				}
				foreach (string f in new[] { "_steamGameTypeTab", "_solitaireExtraCard" })
				{
					Widget<Toggle>(setup, f);
				}
				Set(setup, "_gameTypeTab", Enumerable.Range(0, 5).Select(i => Widget<Toggle>(setup, null)).ToArray());
				Widget<Slider>(setup, "_difficultySlider");
				// The maximum is raised to 5 because a Unity Slider clamps its value to its range,
				// which by default ends at 1, so a count of 3 would not hold.
				Widget<Slider>(setup, "_playerCountSlider").maxValue = 5;
				// The table-talk dropdown gets a separate caption label as its captionText.
				Widget<TMP_Dropdown>(setup, "_tableTalkDropdown").captionText = Widget<TextMeshProUGUI>(setup, null);
				Widget<TMP_Dropdown>(setup, "_characterDropdown0");
				Widget<TMP_Dropdown>(setup, "_characterDropdown1");
				foreach (string f in new[] { "_passwordInput", "_gameNameInput", "_gamePortInput", "_playerNameInput" })
				{
					Widget<TMP_InputField>(setup, f);
				}
				Widget<RectTransform>(setup, "_harrySolitaireSection");
				Widget<Image>(setup, "_harryPortrait");
				ToggleWithLabel template = Widget<ToggleWithLabel>(setup, "_characterVariantToggleTemplate");
				template.Toggle = Widget<Toggle>(template, null);
				template.Label = Widget<LocalizedText>(template, null);
				Widget<CharacterVariantSection>(setup, "_harryVariantToggles").Content = Widget<RectTransform>(setup, null);
				Set(setup, "_characterVariantToggleSections", new[] { Widget<CharacterVariantSection>(setup, null), Widget<CharacterVariantSection>(setup, null) });
				Set(setup, "_privateGameToggleSection", Widget<RectTransform>(setup, null).gameObject);
				Set(setup, "_hostedGameInfoSection", Widget<RectTransform>(setup, null).gameObject);
				Widget<Button>(setup, "_startButton");
				BookDeckOptionDisplay deck = Widget<BookDeckOptionDisplay>(setup, "_deckDisplay");
				Set(deck, "_canvasGroup", deck.GetComponent<CanvasGroup>());
				Widget<Image>(deck, "_art");
				book = Widget<TextMeshProUGUI>(deck, "_title");
				Widget<Image>(deck, "_randomBadge");
			});

			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.SetupGame);
			Assert.True(EngineLoop.RunUntil(() => book?.text == "Storm Front", 600) >= 0);
			return setup;
		}
	}
}
