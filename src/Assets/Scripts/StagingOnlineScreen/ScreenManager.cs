/*
 * Drives the online staging screen: the host's slot and character choices go straight into the
 * session's GameState, and player rows from NumberOfPlayers on are hidden. A connected-player
 * count starts at 1 for the local player and is adjusted by connect and disconnect handlers.
 * Onward opens the Harry dialog unless HarryOrRandomSelected, refuses while the count differs from
 * NumberOfPlayers, and otherwise fades to Play. BookDeckDisplay separately shows one book deck's
 * localized title and art and fades itself in and out.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.AssetList;
using TMPro;
using UnityEngine.EventSystems;

namespace MIMELIO.StagingOnlineScreen
{
	/// <summary>
	/// Guarantees the CanvasGroup that Show and Hide tween.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class BookDeckDisplay : MonoBehaviour
	{
		[SerializeField] private Image _art;
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private CanvasGroup _canvasGroup;

		private BookId _bookId;

		public BookId BookId { get { return _bookId; } }

		public void Assign(BookDeck deck, Sprite sprite, bool locked)
		{
			_bookId = deck.Id;
			// The title key is the deck's StringKey plus "-Title" in the BookDeck domain.
			_title.text = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title");

			_art.sprite = sprite;
		}

		public void Show()
		{
			LeanTween.alphaCanvas(_canvasGroup, 1, 0.25f);
			// Input is switched at once while alpha fades over 0.25 s.
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
		}

		public void Hide()
		{
			LeanTween.alphaCanvas(_canvasGroup, 0, 0.25f);

			// A fading-out display stops taking input immediately.
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
		}
	}

	public class ScreenManager : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _difficultyDisplay;
		[SerializeField] private BookDeckDisplay _bookDeckDisplay;
		[SerializeField] private GameObject[] _playerRows;
		[SerializeField] private GameObject _dialogLayer;
		[SerializeField] private Image _dialogCover;
		[SerializeField] private Transform _harryDialog;
		[SerializeField] private float _dialogPopTime = 0.2f;

		private int _suppressChangeEvents;
		private int _currentPlayer;
		private int _currentSlot;
		/// <summary>
		/// One for the local player, set in Start.
		/// </summary>
		private int _currentPlayerCount;
		
		private GameState _gameState;

		
		private void OnEnable()
		{
			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
		}

		private void OnDisable() 
		{
			AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
		}
		
		private void BackButtonHandler()
		{
			OnBackButton();
		}
		
		public void OnBackButton()
		{
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.SetupGame);
		}

		public void OnOnwardButton()
		{
			if (!_gameState.HarryOrRandomSelected)
			{
				ShowHarryDialog();
			}
			else if (_currentPlayerCount != _gameState.NumberOfPlayers)
			{
				Debug.Log("Incorrect number of players connected.");
			}
			else
			{
				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
			}
		}

		public void OnSlotChange(int playerIndex, int slotIndex)
		{
			_currentPlayer = playerIndex;
			_currentSlot = slotIndex;
		}

		public void OnCharacterSelectionChange(CharacterId characterId)
		{
			// Unlike the hotseat screen, this leaves the slot's variants untouched.
			_gameState.Players[_currentPlayer].Characters[_currentSlot].Id = characterId;
		}

		public void HideHarryDialog()
		{
			_dialogCover.CrossFadeAlpha(0, _dialogPopTime, true);

			LeanTween.scale(_harryDialog.gameObject, Vector3.zero, _dialogPopTime)
				.setOnComplete(() =>
				{
					_dialogLayer.gameObject.SetActive(false);
				});				
		}

		void Start()
		{
			_suppressChangeEvents++;
			Session s = Session.Instance;
			_gameState = s.GameState;

			// Disable all the unused rows.
			for (int i=_gameState.NumberOfPlayers; i<_playerRows.Length; ++i)
			{
				_playerRows[i].SetActive(false);
			}

			_suppressChangeEvents--;

			// We're the player on the screen so we are "connected"
			_currentPlayerCount = 1;
		}

		private void ShowHarryDialog()
		{
			_dialogLayer.gameObject.SetActive(true);
			_dialogCover.CrossFadeAlpha(0, 0, true);
			// Starts transparent each time before fading up.
			_dialogCover.CrossFadeAlpha(0.87843f, _dialogPopTime, true);

			_harryDialog.localScale = Vector3.zero;
			LeanTween.scale(_harryDialog.gameObject, Vector3.one, _dialogPopTime);
		}

		private void OnOnlinePlayerConnected(string connectedMsg)
		{
			// Each connect message adds one; its text is not read.
			_currentPlayerCount++;
		}

		private void OnOnlinePlayerDisconnected(string disconnectedMsg)
		{
			_currentPlayerCount--;
		}
	}
}
