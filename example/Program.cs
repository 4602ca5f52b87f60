// The program's start. Unity would wake Bootstrap, load the Core scene with AppManager and the objects it references,
// and run the player loop; this does that part on the Unity stand-in, then starts a solo game as the setup screen does.
using System;
using System.Collections.Generic;
using System.Reflection;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Flow;
using MIMELIO.Net.Payload;
using MIMELIO.Sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MIMELIO.Example
{
	public static class Program
	{
		public static int Main()
		{
			if (!StartCore())
			{
				Console.Error.WriteLine("The start menu was not reached.");
				return 1;
			}
			Console.WriteLine("Start menu reached: " + ScreenWrangler.Instance.ActiveScreen + " (" + LocalizationManager.LocaleDisplayName + ")");

			Session session = StartSoloGame(BookId.StormFront, CharacterId.KarrinMurphy, CharacterId.ThomasRaith);
			if (!RunUntilState<MIMELIO.Flow.PlayState.PreGamePlanning>(session))
			{
				return 1;
			}
			// Planning done, the player picks who goes first, as Table.FirstTurnSelected sends it.
			session.Bridge.BroadcastMessage(new FirstTurn(new Turn(0, 0)));
			if (!RunUntilState<MIMELIO.Flow.PlayState.PlayerTurn>(session))
			{
				return 1;
			}
			PrintGameState(session.GameState);
			return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
		}

		// Wakes Bootstrap and runs the player loop until the screen wrangler has loaded the start menu.
		public static bool StartCore()
		{
			SceneManager.BuildScene = (scene, mode) =>
			{
				if (scene.name == GameModule.GetName(GameModule.Id.Core))
				{
					BuildCoreScene();
				}
			};

			new GameObject("Bootstrap").AddComponent<Bootstrap>();
			string startScene = GameScreen.GetName(GameScreen.Id.StartMenu);
			return EngineLoop.RunUntil(() => SceneManager.GetSceneByName(startScene).isLoaded, 600) >= 0;
		}

		// Runs the player loop and the session, as PlayScreenManager.Update does, until the play state waits for the player.
		public static bool RunUntilState<T>(Session session)
		{
			if (EngineLoop.RunUntil(() => { session.Update(); return PlaySequencer.Instance.CurrentState is T; }, 6000) < 0)
			{
				Console.Error.WriteLine(typeof(T).Name + " was not reached; the play state is " + PlaySequencer.Instance.CurrentState);
				return false;
			}
			return true;
		}

		// What the setup screen does when the player starts a solo game.
		public static Session StartSoloGame(BookId book, CharacterId first, CharacterId second)
		{
			SetupOptions setup = AppManager.Instance.Options.SetupOptions;
			setup.GameType = GameType.Solitaire;
			setup.NumberOfPlayers = 1;
			setup.BookId = book;
			setup.Characters = new[] { first, second };

			Session session = AppManager.Instance.CreateSession();
			session.InitializeGameState();
			session.GameState.Seed = 20261210;
			session.InitializeSolitaireHost();
			new ViewSequencer();
			session.StartGame();
			return session;
		}

		private static void PrintGameState(GameState state)
		{
			Console.WriteLine("First turn: " + LocalizationManager.GetString(StringDomain.BookDeck, state.BookDeck.StringKey + "-Title") + ", fate " + state.AvailableFate + ", active character " + state.GetCharacterId(state.ActivePlayerIdx, state.ActiveCharacterIdx));
			for (int row = 0; row < 2; row++)
			{
				var names = new List<string>();
				for (int i = 0; i < 6; i++)
				{
					TargetState target = state.GetTargetState(row, i);
					names.Add(target == null ? "-" : LocalizationManager.GetString(StringDomain.BookDeck, state.BookDeck.StringKey + "-Card-" + target.CardId + "-Title"));
				}
				Console.WriteLine("Row " + row + ": " + string.Join(", ", names));
			}
			foreach (Character character in state.Players[0].Characters)
			{
				var hand = new List<string>();
				foreach (PlayerCardId card in character.Hand)
				{
					hand.Add(LocalizationManager.GetString(StringDomain.CharDeck, StaticData.CharacterDecks[(int)card.DeckId].StringKey + "-Card-" + card.CardId + "-Title"));
				}
				Console.WriteLine(character.Id + " hand: " + string.Join(", ", hand));
			}
		}

		// The Core scene: AppManager with the objects its serialized fields reference, the screen wrangler and audio.
		private static void BuildCoreScene()
		{
			var core = new GameObject("Core");
			core.SetActive(false);

			var localization = new LocalizationManager();
			Set(localization, "_stringDomains", new[] { "UI", "CharDeck", "BookDeck" });
			Set(localization, "_supportedLanguages", new List<SupportedLanguage> { new SupportedLanguage { DisplayName = "English", Locale = "en_US" } });
			Set(localization, "_detectableLanguages", new List<DetectableLanguage> { new DetectableLanguage { Id = SystemLanguage.English, Locale = "en_US" } });

			var app = core.AddComponent<AppManager>();
			Set(app, "_localizationManager", localization);
			Set(app, "_cursors", new[] { new MIMELIO.UI.Cursor() });
			Set(app, "_characterPortraits", Portraits("Portrait"));
			Set(app, "_circleCharacterPortraits", Portraits("CirclePortrait"));
			Set(app, "_randomCharacterPortrait", new Sprite("RandomPortrait"));
			Set(app, "_lockCharacterPortrait", new Sprite("LockPortrait"));
			Set(app, "_emptyCharacterPortrait", new Sprite("EmptyPortrait"));

			core.AddComponent<AudioManager>();
			core.AddComponent<SoundLibrary>();
			core.AddComponent<MusicLibrary>();
			core.AddComponent<AmbientAudioLibrary>();
			core.AddComponent<AssetBundleWrangler>();

			var fader = new GameObject("Fader", typeof(RectTransform)).AddComponent<Image>();
			fader.transform.SetParent(core.transform);
			Set(core.AddComponent<ScreenWrangler>(), "_fader", fader);

			core.SetActive(true);
		}

		private static Sprite[] Portraits(string kind)
		{
			var sprites = new Sprite[StaticData.CharacterDecks.Length];
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i] = new Sprite(kind + i);
			}
			return sprites;
		}

		// Sets a serialized field as the scene file would.
		private static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
