/*
 * Displays one book deck choice: either a specific deck with its art and localized title, or a
 * random option with its own sliced sprite, tint and badge. Show and Hide fade the CanvasGroup
 * over a quarter second and switch its input on or off. Clear resets the content and fades it out.
 * The reported BookId is Undefined both after Clear and after AssignRandom.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class BookDeckOptionDisplay : MonoBehaviour
    {
        [SerializeField]
        private Image _art;

        [SerializeField]
        private TextMeshProUGUI _title;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private Sprite _randomBody;

        [SerializeField]
        private Image _randomBadge;

        [SerializeField]
        private Color _randomColor;

        private BookId _bookId;
        public BookId BookId
        {
            get { return _bookId; }
        }

        public void Assign(BookDeck deck, Sprite sprite, bool locked)
        {
            // The title key is the deck's StringKey plus "-Title" in the BookDeck domain. The art
            // type and colour are reset here because AssignRandom switches them to sliced and
            // tinted.
            _bookId = deck.Id;
            _title.text = LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title");
            _art.sprite = sprite;
            _art.type = Image.Type.Simple;
            _art.color = Color.white;
            _randomBadge.gameObject.SetActive(false);
        }

        public void Clear()
        {
            _title.text = string.Empty;
            _bookId = BookId.Undefined;
            _art.sprite = null;
            _art.type = Image.Type.Simple;
            _art.color = Color.white;
            _randomBadge.gameObject.SetActive(false);
            LeanTween.alphaCanvas(_canvasGroup, 0f, 0.25f);
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        public void AssignRandom()
        {
            // Random uses Undefined as its id, the same value Clear sets, so callers cannot tell
            // the two states apart by BookId alone.
            _bookId = BookId.Undefined;
            _title.text = LocalizationManager.GetString(StringDomain.UI, "Setup-Book-Random");
            _art.sprite = _randomBody;
            _art.type = Image.Type.Sliced;
            _art.color = _randomColor;
            _randomBadge.gameObject.SetActive(true);
        }

        public void Show()
        {
            LeanTween.alphaCanvas(_canvasGroup, 1f, 0.25f);
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        public void Hide()
        {
            LeanTween.alphaCanvas(_canvasGroup, 0f, 0.25f);
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }
    }
}
