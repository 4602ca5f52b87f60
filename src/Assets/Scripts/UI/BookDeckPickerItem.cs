/*
 * Shows one entry in the book picker: a card back, a badge, a toggle and counts of four card
 * types. Setting BookId redraws everything through UpdateBook. Undefined shows the random entry;
 * any other id is used as an index into StaticData.BookDecks and into the book card-back sprites.
 * A deck for which IsAuthorized returns false on its Products gets a lock badge, the locked tint
 * and a toggle that cannot be pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.View;
using CardType = MIMELIO.TargetType;

namespace MIMELIO.UI
{
    public class BookDeckPickerItem : MonoBehaviour
    {
        [SerializeField]
        private CardBackView _cardBackView;

        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private Image _badge;

        [SerializeField]
        private Color _lockedColor;

        [SerializeField]
        private Color _randomColor;

        [SerializeField]
        private Sprite _randomBody;

        [SerializeField]
        private Sprite _randomBadge;

        [SerializeField]
        private Sprite _lockBadge;

        [SerializeField]
        private TextMeshProUGUI _casesText;

        [SerializeField]
        private TextMeshProUGUI _foesText;

        [SerializeField]
        private TextMeshProUGUI _obstaclesText;

        [SerializeField]
        private TextMeshProUGUI _advantagesText;

        private BookId _bookId;

        public BookId BookId
        {
            get { return _bookId; }
            set
            {
                _bookId = value;
                UpdateBook();
            }
        }

        public bool IsSelected
        {
            get { return _toggle.isOn; }
            set { _toggle.isOn = value; }
        }

        public void UpdateBook()
        {
            // Undefined stands for the random entry, which uses the random sprite, the random
            // title and the random tint.
            if(_bookId == BookId.Undefined)
            {
                _cardBackView.Initialize(_randomBody, LocalizationManager.GetString(StringDomain.UI, "Setup-Book-Random"), _randomColor);
                _badge.sprite = _randomBadge;
                _badge.gameObject.SetActive(true);
            }
            else
            {
                // The enum value doubles as the array index, so BookDecks and CardBacks must both
                // be ordered by BookId.
                BookDeck deck = StaticData.BookDecks[(int)_bookId];

                Color color = Color.white;
                // Unlocked decks keep a white tint. Locked ones use _lockedColor and cannot be
                // toggled.
                if(AppManager.Instance.IsAuthorized(deck.Products))
                {
                    _badge.gameObject.SetActive(false);
                    _toggle.interactable = true;
                }
                else
                {
                    _badge.gameObject.SetActive(true);
                    _badge.sprite = _lockBadge;
                    color = _lockedColor;
                    _toggle.interactable = false;
                }

                _cardBackView.Initialize(AssetBundleWrangler.Instance.BookBackAssets.CardBacks[(int)_bookId], LocalizationManager.GetString(StringDomain.BookDeck, deck.StringKey + "-Title"), color);
            }

            SetCountLabels();
        }

        private void SetCountLabels()
        {
            // Random and side-job entries show "?" for every count instead of tallying a deck.
            if( _bookId == BookId.Undefined ||
                _bookId == BookId.SideJobs)
            {
                SetCountLabels("?", "?", "?", "?");
            }
            else
            {
                // There is one counter per card type, indexed by the type's enum value, and
                // CardType.Count sizes the array. For example, a deck with 4 Case cards and 2 Foe
                // cards gives counts[Case] = 4 and counts[Foe] = 2.
                int[] counts = new int[(int)CardType.Count];
                BookDeck deck = StaticData.BookDecks[(int)_bookId];
                for(int i = 0; i < deck.Cards.Length; i++) { counts[(int)deck.Cards[i].Type]++; }

                SetCountLabels(counts[(int)CardType.Case].ToString(), counts[(int)CardType.Foe].ToString(), counts[(int)CardType.Obstacle].ToString(), counts[(int)CardType.Advantage].ToString());
            }
        }

        /// <summary>
        /// Each count is inserted with string.Format into a localized template from the UI domain.
        /// </summary>
        private void SetCountLabels(string cases, string foes, string obstacles, string advantages)
        {
            _casesText.text = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Cases"), cases);
            _foesText.text = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Foes"), foes);
            _obstaclesText.text = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Obstacles"), obstacles);
            _advantagesText.text = string.Format(LocalizationManager.GetString(StringDomain.UI, "Play-SideJobs-Setup-Advantages"), advantages);
        }
    }
}
