/*
 * Drives the in-game play screen. Start registers the singleton and creates the ViewSequencer. It
 * then batch-loads asset bundles for every character and the book deck, and the session starts
 * only in the load callback, one end-of-frame later. Update advances the view sequencer, handles
 * incoming messages and updates the session every frame. The class saves hotseat and
 * undefined-type games on quit or pause. It shows disconnect and resign dialogs that queue the
 * lost players in _disconnectedPlayerIds. When either dialog is confirmed,
 * CheckEndGameOnLostPlayer decides whether and how the game ends. Tutorial games tag every
 * isolation raycaster and route the back button to the tutorial panel.
 */
namespace MIMELIO.UI
{
	using System.Collections;
	using System.Collections.Generic;

	using MIMELIO.Core;
	using MIMELIO.Data;
	using MIMELIO.Flow;
	using PlayState = MIMELIO.Flow.PlayState;
	using MIMELIO.TutorialScreen;

	using UnityEngine;

	public class PlayScreenManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start and cleared in OnDestroy, so it is null before this object's Start has
		/// run.
		/// </summary>
		public static PlayScreenManager Instance { get; private set; }

		[SerializeField]
		private TurnCover _turnCover;
		[SerializeField]
		private NetworkTurnChangeCover _networkTurnCover;
		[SerializeField]
		private GameObject _showdownIntro;

		[SerializeField]
		private PlayerDisconnectedDialog _disconnectedOverlay;
		[SerializeField]
		private PlayerResignedDialog _resignedOverlay;

		[SerializeField]
		private RectTransform _optionsButton;

		private AppManager _appMgr;
		private Session _session;
		private ViewSequencer _viewSequencer;

		/// <summary>
		/// Filled once in LoadAssets and reused by UnloadAssets, so the same ids that were loaded
		/// are unloaded.
		/// </summary>
		private List<CharacterId> _characterIds = new List<CharacterId>();
		private List<BookId> _bookIds = new List<BookId>();

		public TurnCover TurnCover
		{
			get { return _turnCover; }
		}

		public NetworkTurnChangeCover NetworkTurnCover
		{
			get { return _networkTurnCover; }
		}

		public ViewSequencer ViewSequencer
		{
			get { return _viewSequencer; }
		}

		private void Start()
		{
			Instance = this;

			_appMgr = AppManager.Instance;
			_viewSequencer = new ViewSequencer();
			_session = Session.Instance;

			MusicLibrary.Instance.StopMusic();

			LoadAssets();

			AppManager.Instance.AddBackButtonHandler(OnBackButton);

			if (_session.GameState.IsTutorial)
			{
				BeginTutorialControls();
			}

			// NOTE: Shift for sizing of screens images
			if ((float)Screen.width / Screen.height >= 2.0f)
			{
				// NOTE: Shift over far right
				Vector2 pivot = _optionsButton.pivot;
				pivot.x = 1f;
				_optionsButton.pivot = pivot;
			}
		}

		private void LoadAssets()
		{
			GameState gameState = Session.Instance.GameState;

			foreach (Player player in gameState.Players)
			{
				foreach (Character character in player.Characters)
				{
					_characterIds.Add(character.Id);
				}
			}

			_bookIds.Add(gameState.BookDeck.Id);

			// StartGame is the load-complete callback, so the session never starts before every
			// listed bundle has loaded.
			AssetBundleWrangler.Instance.BatchLoad(_characterIds, _bookIds, StartGame);
		}

		private void UnloadAssets()
		{
			AssetBundleWrangler.Instance.BatchUnload(_characterIds, _bookIds);
		}

		private void StartGame()
		{
			StartCoroutine(InternalStartGame());
		}

		private IEnumerator InternalStartGame()
		{
			// Session start is deferred to the end of the frame in which loading finished.
			yield return new WaitForEndOfFrame();

			_session.StartGame();

			if (_appMgr.Options.EnableAmbientAudio)
			{
				if (_appMgr.Options.ShuffleAmbientAudio)
				{
					AmbientAudioLibrary.Instance.ShuffleTracks();
				}
				else
				{
					AmbientAudioLibrary.Instance.PlayBookTrack(Session.Instance.GameState.BookId);
				}
			}

			// Only the side that exists gets the handler; OnDisable removes it from the same side.
			if (_session.Bridge.Host != null)
			{
				_session.Bridge.Host.DisconnectedHandler += ShowDisconnectedOverlay;
			}

			if (_session.Bridge.Guest != null)
			{
				_session.Bridge.Guest.DisconnectedHandler += ShowDisconnectedOverlay;
			}
		}

		private void OnDisable()
		{
			// Returns early when Start never ran, or the session has no bridge, so there is
			// nothing to unsubscribe.
			if (_session == null) { return; }
			if (_session.Bridge == null) { return; }

			if (_session.Bridge.Host != null)
			{
				_session.Bridge.Host.DisconnectedHandler -= ShowDisconnectedOverlay;
			}

			if (_session.Bridge.Guest != null)
			{
				_session.Bridge.Guest.DisconnectedHandler -= ShowDisconnectedOverlay;
			}

			AppManager.Instance.RemoveBackButtonHandler(OnBackButton);
		}

		private void Update()
		{
			// Order per frame: ready views advance first, then queued network messages are
			// handled, then the session updates.
			_viewSequencer.AdvanceIfReady();

			_viewSequencer.HandleIncomingMessages();

			_session.Update();
		}

		private void OnBackButton()
		{
			// In tutorials the back button toggles the monkey panel; elsewhere it acts as the
			// options button.
			if (_session.GameState.IsTutorial)
			{
				if (TutorialManager.Exists)
				{
					// NOTE: This has to be used because back button is immediately closing
					if (TutorialManager.Instance.IsMonkeyPanelShowing)
					{
						TutorialManager.Instance.MonkeyReturn();
					}
					else
					{
						TutorialManager.Instance.ShowMonkeyPanel();
					}
				}
			}
			// NOTE: No pause menu for network game, so stubbing with an incongruous menu reason
			else
			{
				OnOptionsButton();
			}
		}

		private void OnApplicationQuit()
		{
			GameState gameState = Session.Instance.GameState;

			if (gameState.IsTutorial)
			{
				return;
			}

			GameType gameType = gameState.GameType;

			// Saving happens only for Undefined and Hotseat game types, never for tutorials.
			if ((gameType == GameType.Undefined) || (gameType == GameType.Hotseat))
			{
				AppManager.Instance.SaveGame();
			}
		}

		private void OnApplicationPause()
		{
			// Pause can arrive before Start assigns _appMgr; in that case nothing is saved.
			if (_appMgr == null) { return; }

			GameState gameState = Session.Instance.GameState;

			if (gameState.IsTutorial)
			{
				return;
			}

			GameType gameType = gameState.GameType;

			if ((gameType == GameType.Undefined) || (gameType == GameType.Hotseat))
			{
				_appMgr.SaveGame();
			}
		}

		private void OnDestroy()
		{
			AmbientAudioLibrary.Instance.StopAmbientAudio();

			_viewSequencer.DiscardInstance();
			Instance = null;
		}

		public void ShowTurnChangeCover(CharacterId characterId, System.Action dismissCallback)
		{
			_turnCover.CharacterId = characterId;
			_turnCover.OnDismiss = dismissCallback;
			_turnCover.gameObject.SetActive(true);
		}

		public void ShowNetworkTurnChangeCover(CharacterId nextTurnCharacterId, System.Action dismissCallback)
		{
			_networkTurnCover.CharacterId = nextTurnCharacterId;
			_networkTurnCover.OnDismiss = dismissCallback;
			_networkTurnCover.gameObject.SetActive(true);
		}

		public void ShowShowdownIntro()
		{
			_showdownIntro.SetActive(true);
		}

		/// <summary>
		/// Returns true when the game has been ended. In a showdown that is still in progress, the
		/// game ends only on a guest whose local player is not active, or on a host when the lost
		/// player is the active one. Otherwise it returns false. Outside a showdown, an in-progress
		/// game ends at once with a victory or defeat screen. A game no longer in progress always
		/// fades to Defeat.
		/// </summary>
		private bool CheckEndGameOnLostPlayer(int playerIdx)
		{
			GameState gameState = Session.Instance.GameState;

			if (gameState.InShowdown)
			{
				if (gameState.InProgress)
				{
					bool isActivePlayerLost = (playerIdx == gameState.ActivePlayerIdx);
					bool activePlayerLeft = Session.Instance.ActivePlayerIsLocal;
					bool isClient = (Session.Instance.Bridge.Guest != null);

					//NOTE: The logic here is a bit precarious since the client can be  "active..."
					if ((isClient && !activePlayerLeft) || (!isClient && isActivePlayerLost))
					{
						// NOTE: We may have effects and triggers in queues, clear these.
						PlaySequencer.Instance.CurrentStack.Clear();
						PlaySequencer.Instance.CurrentQueue.Clear();
						// Read before the end state is enqueued; true means a play state is
						// running and must be told to end.
						bool needsEndPhase = PlaySequencer.Instance.CurrentState != null;

						// NOTE: A player concedes or loses, but the showdown is active.  
						// The opponent may still checkmate, but they might also still lose!
						if (gameState.CheckVictory())
						{
							PlaySequencer.Instance.EnqueueState(new PlayState.EndGameVictory());
						}
						else
						{
							PlaySequencer.Instance.EnqueueState(new PlayState.EndGameDefeat());
						}

						GameStats.Instance.GameEnding();
						// InProgress is cleared before EndGame runs on the current state.
						Session.Instance.GameState.InProgress = false;

						if (needsEndPhase)
						{
							PlaySequencer.Instance.CurrentState.EndGame();
						} // NOTE: Otherwise, we called EndGamePhase early and the sequence already ended

						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			// NOTE: Not in a showdown at all, so go to end game immediately
			else if (gameState.InProgress)
			{
				GameStats.Instance.GameEnding();
				Session.Instance.GameState.InProgress = false;
				if (gameState.CheckVictory())
				{
					ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Victory);
				}
				else
				{
					ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Defeat);
				}

				return true;
			}
			else
			{
				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Defeat);

				return true;
			}
		}

		/// <summary>
		/// In a tutorial this shows the monkey panel. Otherwise it toggles the options overlay and
		/// calls Init(true) only when opening it.
		/// </summary>
		public void OnOptionsButton()
		{
			if (TutorialManager.Exists)
			{
				TutorialManager.Instance.ShowMonkeyPanel();
			}
			else
			{
				OptionsOverlay optionsOverlay = AppManager.Instance.OptionsOverlay;
				bool willOpen = !optionsOverlay.gameObject.activeSelf;
				optionsOverlay.gameObject.SetActive(willOpen);
				if (willOpen)
				{
					optionsOverlay.Init(true);
				}
			}
		}

		public void ShowDisconnectedOverlay(int playerIdx, string playerName)
		{
			// While either dialog is up, a further disconnect or resign is ignored and its player
			// is not queued.
			if (_resignedOverlay.gameObject.activeSelf || _disconnectedOverlay.gameObject.activeSelf)
			{
				return;
			}

			string titleText;
			string bodyText;

			if (playerIdx == Session.Instance.CurrentLocalPlayerIdx)
			{
				bodyText = LocalizationManager.GetString(StringDomain.UI, "Play-Network-Disconnected-Body");
				titleText = LocalizationManager.GetString(StringDomain.UI, "Play-Network-Disconnected-Title");
			}
			else
			{
				// The display name comes from the player's first character's deck.
				Character activeChar = Session.Instance.GameState.Players[playerIdx].Characters[0];
				CharacterDeck deck = StaticData.CharacterDecks[(int)activeChar.Id];
				string displayName = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
				bodyText = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Network-Player-Disconnected-Body"), displayName);
				titleText = LocalizationManager.GetString(StringDomain.UI, "Play-Network-Player-Disconnected-Title");
			}
			_disconnectedOverlay.BodyText.text = bodyText;
			_disconnectedOverlay.Title.text = titleText;

			// Queued so OnConfirmDisconnected can run the end-game check for this player.
			_disconnectedPlayerIds.Add(playerIdx);
			_disconnectedOverlay.gameObject.SetActive(true);
		}

		public void OnConfirmDisconnected()
		{
			_disconnectedOverlay.gameObject.SetActive(false);

			// Stops at the first queued player whose loss ends the game; the queue is cleared
			// either way.
			for (int i = 0; i < _disconnectedPlayerIds.Count; i++)
			{
				if (CheckEndGameOnLostPlayer(_disconnectedPlayerIds[i]))
				{
					break;
				}
			}
			_disconnectedPlayerIds.Clear();
		}

		public void ShowResignedOverlay(int playerIdx)
		{
			if (_resignedOverlay.gameObject.activeSelf || _disconnectedOverlay.gameObject.activeSelf)
			{
				return;
			}

			// Only a remote player in a networked game gets the dialog; in other cases nothing is
			// shown and no player is queued.
			if ((Session.Instance.GameState.GameType != GameType.Undefined) &&
				(Session.Instance.GameState.GameType != GameType.Hotseat) &&
				(playerIdx != Session.Instance.CurrentLocalPlayerIdx))
			{
				Character activeChar = Session.Instance.GameState.Players[playerIdx].Characters[0];
				CharacterDeck deck = StaticData.CharacterDecks[(int)activeChar.Id];
				string displayName = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
				string bodyText = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-Network-Player-Resigned-Body"), displayName);
				string titleText = LocalizationManager.GetString(StringDomain.UI, "Play-Network-Player-Resigned-Title");
				_resignedOverlay.BodyText.text = bodyText;
				_resignedOverlay.Title.text = titleText;

				_disconnectedPlayerIds.Add(playerIdx);
				_resignedOverlay.gameObject.SetActive(true);
			}
		}

		public void OnConfirmPlayerResigned()
		{
			_resignedOverlay.gameObject.SetActive(false);

			for (int i = 0; i < _disconnectedPlayerIds.Count; i++)
			{
				if (CheckEndGameOnLostPlayer(_disconnectedPlayerIds[i]))
				{
					break;
				}
			}
			_disconnectedPlayerIds.Clear();
		}

		/// <summary>
		/// Shared by the disconnect and resign dialogs; filled when either is shown and emptied
		/// when either is confirmed.
		/// </summary>
		private List<int> _disconnectedPlayerIds = new List<int>();

		private void BeginTutorialControls()
		{
			// Every IsolationGraphicRaycaster in the scene gets the "Tutorial" tag;
			// EndTutorialControls sets it back to null.
			var isolatedRaycasters = FindObjectsOfType(typeof(IsolationGraphicRaycaster)) as IsolationGraphicRaycaster[];
			for (int i = 0; i < isolatedRaycasters.Length; ++i)
			{
				isolatedRaycasters[i].IsolationTag = "Tutorial";
			}
		}
		
		public void EndTutorialControls()
		{
			var isolatedRaycasters = FindObjectsOfType(typeof(IsolationGraphicRaycaster)) as IsolationGraphicRaycaster[];
			for (int i = 0; i < isolatedRaycasters.Length; ++i)
			{
				isolatedRaycasters[i].IsolationTag = null;
			}
		}
	}
}
