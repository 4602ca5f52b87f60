/*
 * Fills an action-card face from one card of a CharacterDeck: the localized title, type label,
 * description and variant text, the artwork and portrait, and the fate, damage and range displays,
 * then refreshes the glow. Id and Deck are kept, so Data reads the card from the deck on each call
 * and CompareTo sorts views by deck Id, then by card Id. Zooming uses a separate detail card that
 * CardViewFactory hands out and takes back using the same deck and card ids. Selecting a card
 * forces its highlight on, and unselecting removes it only when the card is not hovered.
 */
using System;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.AssetList;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.View
{
    public class ActionCardView : CardView, IComparable<ActionCardView>
    {
        [SerializeField]
        protected Image _characterPortrait;

        [SerializeField]
        private CardValueDisplay _fateDisplay;

        [SerializeField]
        private CardValueDisplay _damageDisplay;

        [SerializeField]
        private CardValueDisplay _rangeDisplay;

        [SerializeField]
        protected TMPro.TextMeshProUGUI _variantDescText;

        public int Id { get; private set; }
        public CharacterDeck Deck { get; private set; }
        /// <summary>
        /// Indexes the deck's card list on every access, so it needs Initialize to have run and Id
        /// to stay in range.
        /// </summary>
        public ActionCard Data { get { return Deck.Cards[Id]; } }

        public void Initialize(int id, CharacterDeck deck, MIMELIO.AssetList.CharacterDeckAssets assets)
        {
            Id = id;
            Deck = deck;

            var deckPrefix = deck.StringKey;
            // The deck's key and the card index form the base of every lookup key. For example,
            // deck key K and id 3 give "K-Card-3", to which "-Title", "-Desc" or "-Variant-Desc"
            // is added.
            var cardKey = deckPrefix + "-Card-" + id;
            var desc = string.Empty;
            var typeName = string.Empty;
            var variantDesc = string.Empty;

            if (_deckNameText != null)
            {
                _deckNameText.text = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");
            }

            if (_characterPortrait != null)
            {
                _characterPortrait.sprite = deck.Portrait;
            }

            var card = deck.Cards[id];
            switch (card.Type)
            {
                case ActionType.Attack:
                    typeName = LocalizationManager.GetString(StringDomain.UI, "Cards-Attack");
                    break;
                case ActionType.Investigate:
                    typeName = LocalizationManager.GetString(StringDomain.UI, "Cards-Investigate");
                    break;
                case ActionType.Overcome:
                    typeName = LocalizationManager.GetString(StringDomain.UI, "Cards-Overcome");
                    // Row-acting overcome cards get the row text. Other overcome cards get the
                    // single-obstacle text, plus a newline when special text will be appended
                    // below.
                    if (card.ShowDefaultDescription)
                    {
                        if (card.Special is MIMELIO.Card.ActOnRow)
                        {
                            desc = LocalizationManager.GetString(StringDomain.UI, "Cards-Overcome-Row-Obstacles");
                        }
                        else
                        {
                            desc = LocalizationManager.GetString(StringDomain.UI, "Cards-Overcome-1-Obstacle") + (card.Special != null ? "\n" : string.Empty);
                        }
                    }
                    break;
                case ActionType.TakeAdvantage:
                    typeName = LocalizationManager.GetString(StringDomain.UI, "Cards-Take-Advantage");
                    if (card.ShowDefaultDescription)
                    {
                        desc = LocalizationManager.GetString(StringDomain.UI, "Cards-Take-1-Advantage") + (card.Special != null ? "\n" : string.Empty);
                    }
                    break;
            }
            var title = LocalizationManager.GetString(StringDomain.CharDeck, cardKey + "-Title");
            _titleText.text = title;
            name = title;

            // CardArt is indexed by the same card id, so the asset list must have an entry for
            // each card in the deck.
            _artwork.sprite = assets.CardArt[id];

            if (card.Special != null)
            {
                // The deck's own description is appended unless the card is an Overcome whose
                // Special is ActOnRow, where the row text stands alone. For example, a non-row
                // Overcome with a Special and a non-negative SpecialSlot reads "★ " + obstacle
                // text + newline + card description.
                if (card.Type != ActionType.Overcome || !(card.Special is MIMELIO.Card.ActOnRow))
                {
                    desc = ((int)card.SpecialSlot >= 0 ? "★ " : string.Empty) + desc + LocalizationManager.GetString(StringDomain.CharDeck, cardKey + "-Desc");
                }
            }

            if(card.VariantId != -1)
            {
                variantDesc = LocalizationManager.GetString(StringDomain.CharDeck, cardKey + "-Variant-Desc");
            }

            if (_typeText != null)
            {
                _typeText.text = typeName;
            }

            if(_descText != null)
            {
                _descText.SetText(desc);
            }

            if(_variantDescText != null)
            {
                // The variant line is hidden when VariantId is -1 or when the lookup returns an
                // empty string.
                _variantDescText.gameObject.SetActive(!string.IsNullOrEmpty(variantDesc));
                if (!string.IsNullOrEmpty(variantDesc))
                {
                    _variantDescText.SetText(variantDesc);
                }
            }

            // The fate and range displays are always initialized, so they must be assigned; damage
            // is optional. A negative range is shown as 0 with the last flag set, so Range -1
            // becomes Initialize(0, dice, slotFlag, true).
            _fateDisplay.Initialize(card.FPs, card.FPDice, card.SpecialSlot == SpecialSlot.Fate, false);
            if (_damageDisplay != null)
            {
                _damageDisplay.Initialize(card.Damage, card.DamageDice, card.SpecialSlot == SpecialSlot.Damage, false);
            }
            _rangeDisplay.Initialize(card.Range >= 0 ? card.Range : 0, card.RangeDice, card.SpecialSlot == SpecialSlot.Range, card.Range < 0);
            
            UpdateGlow();
        }

        /// <summary>
        /// Orders by deck Id first, then card Id; other and both decks must be non-null, or the
        /// property access throws.
        /// </summary>
        public int CompareTo(ActionCardView other)
        {
            if (Deck.Id < other.Deck.Id)
            {
                return -1;
            }
            else if (Deck.Id > other.Deck.Id)
            {
                return 1;
            }
            else if (Id < other.Id)
            {
                return -1;
            }
            else if (Id > other.Id)
            {
                return 1;
            }

            return 0;
        }

        protected override void CreateDetailCard()
        {
            // The detail view is requested by deck Id and card Id, so it shows the same card at
            // high detail.
            _detailCard = CardViewFactory.AllocateDetailActionCard(Deck.Id, Id);
        }

        protected override void DestroyDetailCard()
        {
            // The detail card is detached and hidden before it goes back to the factory, so a
            // pooled copy does not stay visible in the old slot.
            _detailCard.transform.SetParent(null);
            _detailCard.gameObject.SetActive(false);
            CardViewFactory.FreeDetailActionCard((ActionCardView)_detailCard);
        }

        public override void Select()
        {
            base.Select();
            // The highlight is forced on while selected; UnSelect turns it off only when the card
            // is not hovered, even when HighlightOnHover is false.
            HighlightEnabled = true;
        }

        public override void UnSelect()
        {
            base.UnSelect();

            if (!Hovered)
            {
                HighlightEnabled = false;
            }
        }
    }
}
