/*
 * Creates and destroys the view objects for cards: action and target cards chosen by card type, a
 * character's talent and stunt cards, and book card backs. Each allocator instantiates a prefab
 * held by AppManager, looks up the deck in StaticData and the art in AssetBundleWrangler by id,
 * and passes them to the view's Initialize. Table allocators pick mini or detailed prefabs from
 * the AlwaysUseDetailedCards option, while detail allocators always take the detailed prefabs.
 * Overloads without a book id read the running session's book deck. Each free method clears the
 * view, hides it, detaches its interaction events and destroys its game object.
 */
using System;
using UnityEngine;
using MIMELIO.AssetList;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Card;
using MIMELIO.UI;
using CardBackType = MIMELIO.DeckType;

namespace MIMELIO.View
{
    public static class CardViewFactory
    {
        // Factory Methods here
        #region Factory methods
        private static T AllocateCard<T>(int cardType, T[] prefabs) where T : MonoBehaviour
        {
            // The card type's integer value indexes the prefab array, so each array must be
            // ordered by the type enum; a type value at or beyond the array's length throws.
            T newCard = GameObject.Instantiate(prefabs[cardType]);

            return newCard;
        }

        /// <summary>
        /// Single-prefab form, used for talent, stunt and card-back views, which have one prefab
        /// each rather than one per card type.
        /// </summary>
        private static T AllocateCard<T>(T prefab) where T : MonoBehaviour
        {
            T newCard = GameObject.Instantiate(prefab);

            return newCard;
        }

        #endregion

        // Quick accessor properties for the two possible versions of it.
        private static ActionCardView[] ActionCardPrefabs
        {
            get
            {
                // Read on every access, so a change to AlwaysUseDetailedCards applies to the next
                // table card allocated; with the option off, the mini prefabs are used.
                AppManager app = AppManager.Instance;
                if (app.Options.AlwaysUseDetailedCards)
                {
                    return app.ActionCardPrefabs;
                }
                else
                {
                    return app.MiniActionCardPrefabs;
                }
            }
        }

        private static TargetCardView[] TargetCardPrefabs
        {
            get
            {
                // Same option switch as ActionCardPrefabs, applied to the target card prefab
                // arrays.
                AppManager app = AppManager.Instance;
                if (app.Options.AlwaysUseDetailedCards)
                {
                    return app.TargetCardPrefabs;
                }
                else
                {
                    return app.MiniTargetCardPrefabs;
                }
            }
        }

        private static StuntCardView StuntCardPrefab
        {
            get
            {
                // Same option switch, choosing between the single detailed and mini stunt prefabs.
                AppManager app = AppManager.Instance;
                if (app.Options.AlwaysUseDetailedCards)
                {
                    return app.StuntCardPrefab;
                }
                else
                {
                    return app.MiniStuntCardPrefab;
                }
            }
        }

        private static TalentCardView TalentCardPrefab
        {
            get
            {
                // Same option switch, choosing between the single detailed and mini talent
                // prefabs.
                AppManager app = AppManager.Instance;
                if (app.Options.AlwaysUseDetailedCards)
                {
                    return app.TalentCardPrefab;
                }
                else
                {
                    return app.MiniTalentCardPrefab;
                }
            }
        }

        #region Table Cards

        /// <summary>
        /// The Type of the card at cardIndex in the character deck picks the prefab variant, and
        /// the view then receives that same index together with the deck and the character's asset
        /// set.
        /// </summary>
        public static ActionCardView AllocateTableActionCard(CharacterId characterId, int cardIndex)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            ActionCardView newCard = AllocateCard((int)charDeck.Cards[cardIndex].Type, ActionCardPrefabs);
            newCard.Initialize(cardIndex, charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            return newCard;
        }

        /// <summary>
        /// Uses the book deck of the running session, so Session.Instance and its game state must
        /// already exist when this is called.
        /// </summary>
        public static TargetCardView AllocateTableTargetCard(int cardIndex)
        {
            return AllocateTableTargetCard(Session.Instance.GameState.BookDeck.Id, cardIndex);
        }

        /// <summary>
        /// The Type of the card at cardIndex in the book deck picks the target prefab variant,
        /// following the same steps as the action card allocator.
        /// </summary>
        public static TargetCardView AllocateTableTargetCard(BookId bookId, int cardIndex)
        {
            BookDeck bookDeck = StaticData.BookDecks[(int)bookId];
            TargetCardView newCard = AllocateCard((int)bookDeck.Cards[cardIndex].Type, TargetCardPrefabs);
            newCard.Initialize(cardIndex, bookDeck, AssetBundleWrangler.Instance.BookAssets[bookId]);

            return newCard;
        }

        #endregion

        #region Detail Cards

        /// <summary>
        /// Unlike the table version, this always takes the detailed action prefabs, whatever the
        /// AlwaysUseDetailedCards option says.
        /// </summary>
        public static ActionCardView AllocateDetailActionCard(CharacterId characterId, int cardIndex)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            ActionCardView newCard = AllocateCard((int)charDeck.Cards[cardIndex].Type, AppManager.Instance.ActionCardPrefabs);
            newCard.Initialize(cardIndex, charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            return newCard;
        }

        /// <summary>
        /// Uses the running session's book deck, so a session must exist.
        /// </summary>
        public static TargetCardView AllocateDetailTargetCard(int cardIndex)
        {
            return AllocateDetailTargetCard(Session.Instance.GameState.BookDeck.Id, cardIndex);
        }

        /// <summary>
        /// Always takes the detailed target prefabs, regardless of the option that table cards
        /// follow.
        /// </summary>
        public static TargetCardView AllocateDetailTargetCard(BookId bookId, int cardIndex)
        {
            BookDeck bookDeck = StaticData.BookDecks[(int)bookId];
            TargetCardView newCard = AllocateCard((int)bookDeck.Cards[cardIndex].Type, AppManager.Instance.TargetCardPrefabs);
            newCard.Initialize(cardIndex, bookDeck, AssetBundleWrangler.Instance.BookAssets[bookId]);

            return newCard;
        }

        /// <summary>
        /// Talent cards have a single prefab, so no card type is read; the whole character deck and
        /// its assets are passed to Initialize.
        /// </summary>
        public static TalentCardView AllocateTableTalentCard(CharacterId characterId)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            TalentCardView newCard = AllocateCard(TalentCardPrefab);
            newCard.Initialize(charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            // Registration is skipped outside a session or when no tutorial manager exists;
            // otherwise the view's transform is registered under the "Talent-Card" key.
            if(Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.RegisterTutorialElement("Talent-Card", newCard.transform as RectTransform);

            return newCard;
        }

        public static TalentCardView AllocateDetailTalentCard(CharacterId characterId)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            // Always instantiates the detailed talent prefab and registers it under the same
            // tutorial key as the table version.
            TalentCardView newCard = AllocateCard(AppManager.Instance.TalentCardPrefab);
            newCard.Initialize(charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            if (Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.RegisterTutorialElement("Talent-Card", newCard.transform as RectTransform);

            return newCard;
        }

        /// <summary>
        /// Mirrors the table talent allocator, using the stunt prefab chosen by the detail option.
        /// </summary>
        public static StuntCardView AllocateTableStuntCard(CharacterId characterId)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            StuntCardView newCard = AllocateCard(StuntCardPrefab);
            newCard.Initialize(charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            // Registered under the "Stunt-Card" key; FreeDetailStuntCard unregisters the same key.
            if (Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.RegisterTutorialElement("Stunt-Card", newCard.transform as RectTransform);

            return newCard;
        }

        public static StuntCardView AllocateDetailStuntCard(CharacterId characterId)
        {
            CharacterDeck charDeck = StaticData.CharacterDecks[(int)characterId];
            StuntCardView newCard = AllocateCard(AppManager.Instance.StuntCardPrefab);
            newCard.Initialize(charDeck, AssetBundleWrangler.Instance.CharacterAssets[characterId]);

            if (Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.RegisterTutorialElement("Stunt-Card", newCard.transform as RectTransform);

            return newCard;
        }

        /// <summary>
        /// Uses the running session's book deck, so a session must exist.
        /// </summary>
        public static CardBackView AllocateBookBackFromDeck()
        {
            return AllocateBookBackFromDeck(Session.Instance.GameState.BookDeck.Id);
        }

        public static CardBackView AllocateBookBackFromDeck(BookId bookId)
        {
            // Check this because the BookBackAssets play first, and may still not be complete.
            Sprite backSprite = AssetBundleWrangler.Instance.BookAssets[bookId].Back;
            if (backSprite == null)
            {
                // The error is only logged, and a card back is still allocated with a null sprite.
                Debug.LogError("Book " + bookId + " does not contain a card back sprite in its atlas.\nYou will need to call AllocateBookBackFromBacks() to pull it from the back atlas.");
            }

            return AllocateBookBack(bookId, backSprite);
        }

        public static CardBackView AllocateBookBackFromBacks()
        {
            return AllocateBookBackFromBacks(Session.Instance.GameState.BookDeck.Id);
        }

        /// <summary>
        /// Takes the sprite from the separate back atlas, indexed by the book id's integer value.
        /// </summary>
        public static CardBackView AllocateBookBackFromBacks(BookId bookId)
        {
            return AllocateBookBack(bookId, AssetBundleWrangler.Instance.BookBackAssets.CardBacks[(int)bookId]);
        }

        private static CardBackView AllocateBookBack(BookId bookId, Sprite sprite)
        {
            BookDeck bookDeck = StaticData.BookDecks[(int)bookId];
            // Card backs for every book share the prefab at the Book slot of CardBackPrefabs; only
            // the sprite and title differ.
            CardBackView newCard = AllocateCard(AppManager.Instance.CardBackPrefabs[(int)CardBackType.Book]);

            string stringKey = bookDeck.StringKey;
            // The title key is the deck's string key plus "-Title", looked up in the BookDeck
            // string domain.
            string title = LocalizationManager.GetString(StringDomain.BookDeck, stringKey + "-Title");
            newCard.Initialize(sprite, title);

            return newCard;
        }

        #endregion

        #region Free Cards

        public static void FreeTableActionCard(ActionCardView card)
        {
            // Unity's overloaded bool test makes this return both for null references and for
            // views whose objects were already destroyed.
            if (!card)
            {
                return;
            }

            // Teardown order is clear, hide, detach CardInteractions listeners, then destroy; the
            // GetComponent call needs the prefab to carry a CardInteractions component.
            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Same teardown as FreeTableActionCard, applied to a target card view.
        /// </summary>
        public static void FreeTableTargetCard(TargetCardView card)
        {
            if (!card)
            {
                return;
            }

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Same teardown as the table action card.
        /// </summary>
        public static void FreeDetailActionCard(ActionCardView card)
        {
            if (!card)
            {
                return;
            }

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Same teardown as the table target card.
        /// </summary>
        public static void FreeDetailTargetCard(TargetCardView card)
        {
            if (!card)
            {
                return;
            }

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        public static void FreeDetailTalentCard(TalentCardView card)
        {
            if (!card)
            {
                return;
            }

            // Unregisters under the same key that the allocators used, before the view is cleared
            // and destroyed.
            if (Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.UnregisterTutorialElement("Talent-Card", card.transform as RectTransform);

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        public static void FreeDetailStuntCard(StuntCardView card)
        {
            if (!card)
            {
                return;
            }

            // Unregisters the "Stunt-Card" key before the usual teardown.
            if (Session.Instance != null && TutorialScreen.TutorialManager.Exists)
              TutorialScreen.TutorialManager.Instance.UnregisterTutorialElement("Stunt-Card", card.transform as RectTransform);

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners. This is here because detail versions now using the same card type.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching free method; a null card or any other
        /// CardView subtype is left untouched.
        /// </summary>
        public static void FreeDetailCard(CardView card)
        {
            if (card is ActionCardView)
            {
                FreeDetailActionCard(card as ActionCardView);
            }
            else if (card is TargetCardView)
            {
                FreeDetailTargetCard(card as TargetCardView);
            }
            else if (card is TalentCardView)
            {
                FreeDetailTalentCard(card as TalentCardView);
            }
            else if (card is StuntCardView)
            {
                FreeDetailStuntCard(card as StuntCardView);
            }
        }

        /// <summary>
        /// Card backs get the same teardown as the other views but are never registered with the
        /// tutorial manager, so there is nothing to unregister.
        /// </summary>
        public static void FreeCardBack(CardBackView card)
        {
            if (!card)
            {
                return;
            }

            card.Clear();
            card.gameObject.SetActive(false);

            // Remove existing listeners.
            card.GetComponent<CardInteractions>().DetachAllEvents();

            GameObject.Destroy(card.gameObject);
        }

        #endregion
    }
}
