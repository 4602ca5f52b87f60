/*
 * Talent card view for a character deck; the card has a back face only when the deck's talent has
 * RequiresReady set. Initialize fills the front, and the back too when the card is two-sided, from
 * localized strings and deck art, then shows the front. The deck id is kept so detail views can be
 * allocated and freed through CardViewFactory.
 */
using UnityEngine;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.AssetList;
using MIMELIO.Card;

namespace MIMELIO.View
{
    public class TalentCardView : CharFeatureCardView
    {
        private Talent _rules;
        private CharacterId _deckId;

        public Talent Rules { get { return _rules; } }

        public override bool IsTwoSided
        {
            get { return _rules.RequiresReady; }
        }

        public void Initialize(CharacterDeck deck, CharacterDeckAssets assets)
        {
            _deckId = deck.Id;
            _deckNameText.text = LocalizationManager.GetString(StringDomain.CharDeck, deck.StringKey + "-Name");

            // _rules must be set before IsTwoSided is read below, because that property reads it.
            _rules = deck.Talent;
            string stringKey = deck.StringKey;
            string title = LocalizationManager.GetString(StringDomain.UI, "Cards-Talent");

            _titleText.text  = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Talent-Title");

            _frontDesc = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Talent-Front-Desc");
            _frontArt  = assets.TalentFront;
            // Two-sided talents label the front "unready" and the back "ready"; one-sided ones use
            // the plain title and leave the back fields unset.
            if (IsTwoSided)
            {
                _frontType = title + " " + LocalizationManager.GetString(StringDomain.UI, "Cards-Unready");

                _backType = title + " " + LocalizationManager.GetString(StringDomain.UI, "Cards-Ready");
                _backDesc = LocalizationManager.GetString(StringDomain.CharDeck, stringKey + "-Talent-Back-Desc");
                _backArt = assets.TalentBack;
            }
            else
            {
                _frontType = title;
            }

            ShowFront();
        }

        protected override void CreateDetailCard()
        {
            _detailCard = CardViewFactory.AllocateDetailTalentCard(_deckId);
        }

        protected override void DestroyDetailCard()
        {
            // The detail copy is detached and hidden, then freed through the factory, which also
            // unregisters its tutorial key.
            _detailCard.transform.SetParent(null);

            _detailCard.gameObject.SetActive(false);
            CardViewFactory.FreeDetailTalentCard((TalentCardView)_detailCard);
        }
    }
}
