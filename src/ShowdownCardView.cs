/*
 * Fills a showdown card from a book deck: localized book and showdown titles, the deck's showdown
 * image, and one option view per foe option and per case option. Initialize first hides every
 * option view, then shows as many as the showdown defines, or a "none" row when a list is empty,
 * so it can be called again on the same view.
 */
using System;
using MIMELIO.Core;
using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    public class ShowdownCardView : MonoBehaviour
    {
        private static readonly string BookTitleKey = "{0}-Title";
        /// <summary>
        /// Formatted with the book's string key and the showdown index, so key "B" and index 1 give
        /// "B-Showdown-1-Title".
        /// </summary>
        private static readonly string ShowdownTitleKey = "{0}-Showdown-{1}-Title";

        [SerializeField]
        private TextMeshProUGUI _bookTitle;

        [SerializeField]
        private TextMeshProUGUI _showdownTitle;
        
        [SerializeField]
        private Image           _image;

        [SerializeField]
        private RectTransform _foesNoneRow;

        [SerializeField]
        private RectTransform _casesNoneRow;
        
        [SerializeField]
        private ShowdownOptionView[] _foeOptions;
        
        [SerializeField]
        private ShowdownOptionView[] _caseOptions;

        public void Initialize(int showdownIdx, BookDeck bookDeck, BookDeckAssets bookDeckAssets)
        {
            string bookKey = bookDeck.StringKey;
            // showdownIdx indexes the deck's Showdowns array and also supplies the number in the
            // showdown title key.
            Showdown showdown = bookDeck.Showdowns[showdownIdx];

            _bookTitle.text = LocalizationManager.GetString(StringDomain.BookDeck, String.Format(BookTitleKey, bookKey));
            _showdownTitle.text = LocalizationManager.GetString(StringDomain.BookDeck, String.Format(ShowdownTitleKey, bookKey, showdownIdx));
            _image.sprite = bookDeckAssets.Showdown;

            // Hiding every slot first clears any options left visible by an earlier call.
            for (int i = 0; i < _foeOptions.Length; ++i)
            {
                _foeOptions[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _caseOptions.Length; ++i)
            {
                _caseOptions[i].gameObject.SetActive(false);
            }

            if (showdown.FoeOptions.Length == 0)
            {
                _foesNoneRow.gameObject.SetActive(true);
            }
            else
            {
                _foesNoneRow.gameObject.SetActive(false);
                // Options fill the serialized slots in order, so a showdown with more options than
                // slots throws an index error.
                for (int i = 0; i < showdown.FoeOptions.Length; ++i)
                {
                    _foeOptions[i].gameObject.SetActive(true);
                    _foeOptions[i].ShowdownOption = showdown.FoeOptions[i];
                }
            }

            if (showdown.CaseOptions.Length == 0)
            {
                _casesNoneRow.gameObject.SetActive(true);
            }
            else
            {
                _casesNoneRow.gameObject.SetActive(false);
                for (int i = 0; i < showdown.CaseOptions.Length; ++i)
                {
                    _caseOptions[i].gameObject.SetActive(true);
                    _caseOptions[i].ShowdownOption = showdown.CaseOptions[i];
                }
            }
        }
    }
}
