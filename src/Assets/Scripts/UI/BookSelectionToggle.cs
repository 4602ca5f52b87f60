/*
 * A book choice toggle that shows a book image and a title localized by key, and records which
 * BookId it stands for. Setting Locked shows the lock icon and makes the Toggle on the same
 * GameObject non-interactable; clearing it reverses both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class BookSelectionToggle : MonoBehaviour
    {
        [SerializeField]
        private Image _bookImage;

        [SerializeField]
        private LocalizedText _bookText;

        [SerializeField]
        private Image _lockImage;

        private bool _locked;
        private BookId _bookId = BookId.Undefined;

        public BookId BookId
        {
            get { return _bookId; }
            set { _bookId = value; }
        }

        public bool Locked
        {
            get { return _locked; }
            set
            {
                _locked = value;
                _lockImage.gameObject.SetActive(value);
                GetComponent<Toggle>().interactable = !value;
            }
        }

        public void SetBookSpriteAndTitle(Sprite sprite, string titleKey)
        {
            _bookImage.sprite = sprite;
            _bookText.Key = titleKey;
        }
	}
}
