/*
 * Shows one book deck as a card with its localized title and art, fading it in or out over a
 * quarter second while input switches at once.
 */
using MIMELIO.Data;
using MIMELIO.Core;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.StagingOnlineDirectScreen
{
	[RequireComponent(typeof(CanvasGroup))]
	public class BookDeckDisplay : MonoBehaviour
	{
		[SerializeField]
		private Image _art = null;
		[SerializeField]
		private TextMeshProUGUI _title = null;

		[SerializeField]
		private CanvasGroup _canvasGroup = null;

		private BookId _bookId;

		public BookId BookId { get { return _bookId; } }
		
		public void Assign(BookDeck deck, Sprite sprite, bool locked)
		{
			_bookId = deck.Id;

			// The lookup key is the deck's string key plus "-Title", so a deck keyed "Forest"
			// reads "Forest-Title".
			_title.text = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title");
			_art.sprite = sprite;
		}

		public void Show()
		{
			LeanTween.alphaCanvas(_canvasGroup, 1.0f, 0.25f);
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
		}

		public void Hide()
		{
			LeanTween.alphaCanvas(_canvasGroup, 0.0f, 0.25f);
			// Input is cut off immediately, so a fading card takes no clicks.
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
		}

	}

}
