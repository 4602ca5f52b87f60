/*
 * Stunt card view for a character deck. It is always two-sided, with a deck-specific front and a
 * "used" back whose description is shared by every deck. Initialize fills both faces from
 * localized strings and deck art, then shows the front. The deck id is kept so detail views can be
 * allocated and freed through CardViewFactory.
 */
using UnityEngine;
using MIMELIO.Core;
using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.Card;

namespace MIMELIO.View
{
    public class StuntCardView : CharFeatureCardView
    {
        private Stunt _rules;
        private CharacterId _deckId;

        public Stunt Rules { get { return _rules; } }

        public override bool IsTwoSided
        {
            get { return true; }
        }

        public void Initialize(CharacterDeck deck, CharacterDeckAssets assets)
        {
            _deckId = deck.Id;
            _deckNameText.text = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");

            _rules = deck.Stunt;
            string stringKey = deck.StringKey;
            string title     = LocalizationManager.GetString(StringDomain.UI, "Cards-Stunt");

            _titleText.text = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Stunt-Title");

            _frontDesc  = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Stunt-Front-Desc");
            _frontArt   = assets.StuntFront;
            _frontType  = title;

            // The back type is the localized stunt label and the localized "used" label, joined
            // with a space.
            _backType   = title + " " + LocalizationManager.GetString(StringDomain.UI, "Cards-Used");
            _backDesc   = LocalizationManager.GetString(StringDomain.UI, "Cards-Stunt-Back-Desc");
            _backArt    = assets.StuntBack;

            ShowFront();
        }

        protected override void CreateDetailCard()
        {
            _detailCard = CardViewFactory.AllocateDetailStuntCard(_deckId);
        }

        protected override void DestroyDetailCard()
        {
            // The detail copy is detached from its parent and hidden, then the factory
            // unregisters, clears and destroys it.
            _detailCard.transform.SetParent(null);

            _detailCard.gameObject.SetActive(false);
            CardViewFactory.FreeDetailStuntCard((StuntCardView)_detailCard);
        }
    }
}
