/*
 * Lets the player choose a book deck from a toggle list that is built on the first Show. Assemble
 * clones a prototype item for every enabled deck in StaticData.BookDecks, plus an optional random
 * entry, and the clones share the prototype's ToggleGroup. The chosen id lives in
 * _currentSelection. The toggles write it through OnSelect, and setting CurrentSelection pushes it
 * back to the toggles through UpdateSelection, which mutes OnSelect while it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;
using MIMELIO.Data;
using System.Collections.Generic;

namespace MIMELIO.UI
{
    public class BookDeckPicker : MonoBehaviour
    {
        private const float RevealTime = 0.25f;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private BookDeckPickerItem _prototypeItem;

        [SerializeField]
        private bool _allowRandomBook = true;

        private bool _visible;
        private bool _assembled;
        private bool _suppressEvents;

        private ToggleGroup _itemGroup;
        private BookId _currentSelection = BookId.Undefined;
        private List<BookDeckPickerItem> _items = new List<BookDeckPickerItem>();

        public BookId CurrentSelection
        {
            get { return _currentSelection; }
            // While the picker is hidden only the value is stored; Show later applies it to the
            // toggles.
            set
            {
                _currentSelection = value;
                if(_visible) { UpdateSelection(); }
            }
        }

        public void Show()
        {
            if(_visible) { return; }

            if(_assembled == false) { Assemble(); }

            gameObject.SetActive(true);
            _visible = true;
            UpdateSelection();
            LeanTween.alphaCanvas(_canvasGroup, 1f, RevealTime);
        }

        public void Hide()
        {
            _visible = false;
            // The object is deactivated only after the fade finishes, so it stays visible while
            // fading out.
            LeanTween.alphaCanvas(_canvasGroup, 0f, RevealTime)
                     .setOnComplete(() => gameObject.SetActive(false));
        }

        public void OnSelect(bool value)
        {
            if(_suppressEvents) { return; }

            // With no toggle on, the selection becomes Undefined, which is also the id of the
            // random entry.
            if(_itemGroup.AnyTogglesOn() == false)
            {
                _currentSelection = BookId.Undefined;
                return;
            }

            // A toggle group also fires for the toggle that turns off; only the toggle that turns
            // on is used to find the new selection.
            if(value == false) { return; }

            for(int i = 0; i < _items.Count; i++)
            {
                if(_items[i].IsSelected)
                {
                    _currentSelection = _items[i].BookId;
                    break;
                }
            }
        }

        private void Assemble()
        {
            BookDeck[] books = StaticData.BookDecks;
            BookDeckPickerItem item;

            for(int i = 0; i < books.Length; i++)
            {
                if(books[i] == null) { continue; }
                if(books[i].Enabled == false) { continue; }

                item = Instantiate<BookDeckPickerItem>( _prototypeItem, _prototypeItem.transform.parent);
                item.BookId = books[i].Id;
                _items.Add(item);
            }

            if(_allowRandomBook)
            {
                item = Instantiate<BookDeckPickerItem>(_prototypeItem, _prototypeItem.transform.parent);
                // The random entry uses Undefined as its id, so an Undefined selection picks this
                // entry in UpdateSelection.
                item.BookId = BookId.Undefined;
                _items.Add(item);
            }

            // The clones are made from the prototype, so they share its ToggleGroup. The prototype
            // itself is then hidden and never added to _items.
            _itemGroup = _prototypeItem.GetComponent<Toggle>().group;
            _prototypeItem.gameObject.SetActive(false);
            _assembled = true;
        }

        private void UpdateSelection()
        {
            // OnSelect is muted while a toggle is set from code, so the change does not write back
            // into _currentSelection. If no item has the current id, no toggle is changed.
            _suppressEvents = true;

            for(int i = 0; i < _items.Count; i++)
            {
                if(_items[i].BookId == _currentSelection)
                {
                    _items[i].IsSelected = true;
                    break;
                }
            }

            _suppressEvents = false;
        }
    }
}
