/*
 * Row view for one book's statistics: it sets the book image, a localization key for the title,
 * and the victory and total counts as text, while BookId is only stored for callers.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;
using TMPro;

namespace MIMELIO.UI
{
    public class BookDeckStats : MonoBehaviour
    {
        [SerializeField] private Image _bookImage = null;
        [SerializeField] private LocalizedText _bookText = null;
        [SerializeField] private TextMeshProUGUI _victoryCount = null;
        [SerializeField] private TextMeshProUGUI _totalCount = null;

        private BookId _bookId = BookId.Undefined;

        public BookId BookId { get { return _bookId; } set { _bookId = value; } }

        public void SetBookSpriteAndTitle(Sprite sprite, string titleKey)
        {
            _bookImage.sprite = sprite;
            // The title is passed as a key for LocalizedText, not as display text.
            _bookText.Key = titleKey;
        }

        public void SetCounts(int victoryCount, int totalCount)
        {
            _victoryCount.text = victoryCount.ToString();
            _totalCount.text = totalCount.ToString();
        }
    }
}
