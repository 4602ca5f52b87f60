/*
 * Shows the target cards in two rows, upper and lower. For each row, a list of card views is
 * paired with a fixed array of slot RectTransforms: the card at list index i belongs to slot i.
 * Picking a card sends a select or cancel message. SwapCards, MoveCard, CloseSlot and OpenSlot
 * change the lists, point each moved card's Slot at its new position, and animate the cards there.
 * In showdown mode the board art is removed, the layout is spread out, and pooled
 * ShowdownCardAttachment objects are parented onto the cards.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.UI;
using MIMELIO.View;
using MIMELIO.Sound;
using MIMELIO.Local;
using MIMELIO.TutorialScreen;

namespace MIMELIO.UI
{
    public class TargetBoard : AbstractCardCollectionView
    {
        /// <summary>
        /// Slot arrays have a fixed length while the card lists grow and shrink, so a row's list
        /// must never hold more cards than its slot array.
        /// </summary>
        [SerializeField]
        private RectTransform[]           _upperCardSlots;
        [SerializeField]
        private RectTransform[]           _lowerCardSlots;

        [SerializeField]
        private GameObject                _boardArtLeft;

        [SerializeField]
        private GameObject                _boardArtRight;

        [SerializeField]
        private ShowdownCardAttachment    _showdownCardAttachmentPrefab;

        /// <summary>
        /// Fetched in Awake; SetupShowdown uses it, so it must not be called before Awake has run.
        /// </summary>
        private VerticalLayoutGroup       _layout;

        [SerializeField]
        private List<TargetCardView>      _upperCards = new List<TargetCardView>();

        [SerializeField]
        private List<TargetCardView>      _lowerCards = new List<TargetCardView>();

        /// <summary>
        /// Attachments released by HideShowdownCardOptions wait here for reuse instead of being
        /// destroyed.
        /// </summary>
        Stack<ShowdownCardAttachment>     _showdownCardAttachmentPool = new Stack<ShowdownCardAttachment>();

        public RectTransform[] UpperCardSlots   { get { return _upperCardSlots; } }
        public RectTransform[] LowerCardSlots   { get { return _lowerCardSlots; } }
        public List<TargetCardView> UpperCards  { get { return _upperCards; } }
        public List<TargetCardView> LowerCards  { get { return _lowerCards; } }

        void Awake()
        {
            _layout = GetComponent<VerticalLayoutGroup>();
        }

        protected override void RegisterOneCardEvents( CardInteractions cardInteractions )
        {
            cardInteractions.OnPick.AddListener(OnCardPick);
            cardInteractions.OnZoom.AddListener(OnCardZoom);
        }

        protected override void UnregisterOneCardEvents( CardInteractions cardInteractions)
        {
            cardInteractions.OnPick.RemoveListener(OnCardPick);
            cardInteractions.OnZoom.RemoveListener(OnCardZoom);
        }

        /// <summary>
        /// Toggles the selection: picking the card that is already selected sends CancelTargetCard,
        /// and picking any other card sends SelectTargetCard with its id. Tutorial triggers fire
        /// only when a TutorialManager exists. Picks are ignored while CanPick is false.
        /// </summary>
        void OnCardPick(CardView card)
        {
            if (!CanPick)
                return;

            var targetCard = card as TargetCardView;

            if (targetCard.Selected)
            {
                ViewSequencer.Instance.DispatchMessage(new CancelTargetCard());

                if (TutorialManager.Exists)
                    TutorialManager.Instance.Trigger(TutorialTrigger.Deselect);
            }
            else
            {
                ViewSequencer.Instance.DispatchMessage(new SelectTargetCard(targetCard.Data.Id));

                if (TutorialManager.Exists)
                    TutorialManager.Instance.Trigger(TutorialTrigger.Select);
            }
        }

        /// <summary>
        /// Searches the upper row first, then the lower row. A card that is not found gives row
        /// Upper and slot -1, so callers must check for -1 before indexing with the result.
        /// </summary>
        public void FindCardSlot(int cardId, out TargetRow row, out int slot)
        {
            for (int cardIdx = 0; cardIdx < _upperCards.Count; cardIdx++)
            {
                if (_upperCards[cardIdx].Data.Id == cardId)
                {
                    row  = TargetRow.Upper;
                    slot = cardIdx;
                    return;
                }
            }

            for (int cardIdx = 0; cardIdx < _lowerCards.Count; cardIdx++)
            {
                if (_lowerCards[cardIdx].Data.Id == cardId)
                {
                    row  = TargetRow.Lower;
                    slot = cardIdx;
                    return;
                }
            }

            row  = TargetRow.Upper;
            slot = -1;
        }

        /// <summary>
        /// Searches only the given row; slot is -1 when the id is absent from it.
        /// </summary>
        public void FindCardSlot(int cardId, TargetRow row, out int slot)
        {
            List<TargetCardView>  cardViews    = row == TargetRow.Upper ? _upperCards : _lowerCards;

            for (int cardIdx = 0; cardIdx < cardViews.Count; cardIdx++)
            {
                if (cardViews[cardIdx].Data.Id == cardId)
                {
                    row = TargetRow.Upper;
                    slot = cardIdx;
                    return;
                }
            }

            slot = -1;
        }

        public RectTransform [] GetSlotsForRow(TargetRow row)
        {
            return row == TargetRow.Upper ? _upperCardSlots : _lowerCardSlots;
        }

        public List<TargetCardView> GetCardsForRow(TargetRow row)
        {
            return row == TargetRow.Upper ? _upperCards : _lowerCards;
        }

        /// <summary>
        /// Index 0 means the upper row; any other value selects the lower row.
        /// </summary>
        public List<TargetCardView> GetCardsForRow(int rowIndex)
        {
            return rowIndex == 0 ?  _upperCards : _lowerCards;
        }

        public RectTransform GetCardSlot(TargetRow row, int slot)
        {
            return GetSlotsForRow(row)[slot];
        }

        /// <summary>
        /// Passes the search result straight to indexing, so the id must be on the board.
        /// </summary>
        public RectTransform GetCardSlot(int cardId)
        {
            TargetRow row;
            int       slot;

            FindCardSlot(cardId, out row, out slot);

            return GetCardSlot(row, slot);
        }

        public TargetCardView GetCardView(TargetRow row, int slot)
        {
            return GetCardsForRow(row)[slot];
        }

        /// <summary>
        /// Returns null when the id is in neither row; upper-row matches win.
        /// </summary>
        public TargetCardView GetCardView(int cardId)
        {
            for (int cardIdx = 0; cardIdx < _upperCards.Count; cardIdx++)
            {
                if (_upperCards[cardIdx].Data.Id == cardId)
                {
                    return _upperCards[cardIdx];
                }
            }

            for (int cardIdx = 0; cardIdx < _lowerCards.Count; cardIdx++)
            {
                if (_lowerCards[cardIdx].Data.Id == cardId)
                {
                    return _lowerCards[cardIdx];
                }
            }

            return null;
        }

        public TargetCardView GetCardView(Data.TargetCard card)
        {
            for (int cardIdx = 0; cardIdx < _upperCards.Count; cardIdx++)
            {
                if (_upperCards[cardIdx].Data.Id == card.Id)
                {
                    return _upperCards[cardIdx];
                }
            }

            for (int cardIdx = 0; cardIdx < _lowerCards.Count; cardIdx++)
            {
                if (_lowerCards[cardIdx].Data.Id == card.Id)
                {
                    return _lowerCards[cardIdx];
                }
            }

            return null;
        }

        /// <summary>
        /// Exchanges two cards, within a row or across rows. The lists and Slot fields are updated
        /// at once, while the cards are still flying, so lookups already see the new layout.
        /// Swapping a slot with itself runs the callback immediately and plays no animation or
        /// sound.
        /// </summary>
        public void SwapCards(TargetRow row0, int slot0, TargetRow row1, int slot1, float duration, Action callback  = null)
        {
            if (row0 == row1 && slot0 == slot1)
            {
                if (callback != null)
                    callback();
                return;
            }

            RectTransform[]       slots0     = GetSlotsForRow(row0);
            List<TargetCardView>  cardViews0 = GetCardsForRow(row0);

            RectTransform[]       slots1     = GetSlotsForRow(row1);
            List<TargetCardView>  cardViews1 = GetCardsForRow(row1);

            RectTransform pos0  = slots0[slot0];
            RectTransform pos1  = slots1[slot1];

            TargetCardView card0 = cardViews0[slot0];
            TargetCardView card1 = cardViews1[slot1];

            card0.HighlightEnabled = false;
            card1.HighlightEnabled = false;
            // Animate.
            card0.FlyTo(pos1, true, duration, LeanTweenType.easeInOutCirc, false, null);
            card1.FlyTo(pos0, true, duration, LeanTweenType.easeInOutCirc, false, null);

            // Slot is where FlyHome returns a card, so it must match the card's new list position.
            card0.Slot  = pos1;
            card1.Slot  = pos0;

            cardViews0[slot0] = card1;
            cardViews1[slot1] = card0;

            SoundLibrary.Instance.PlayFxSound(FxSound.MoveCard);

            if (callback != null)
                LeanTween.delayedCall(duration, callback);
        }

        /// <summary>
        /// Removes the card from its slot (cards to its right close the gap), then inserts it at
        /// the target slot (cards from there on shift right). It then flies the card home and runs
        /// the callback when that flight completes.
        /// </summary>
        public void MoveCard(TargetRow row0, int slot0, TargetRow row1, int slot1, float duration, Action callback = null)
        {
            if (row0 == row1 && slot0 == slot1)
            {
                if (callback != null)
                    callback();
                return;
            }

            List<TargetCardView>  cardViews0 = GetCardsForRow(row0);

            List<TargetCardView>  cardViews1 = GetCardsForRow(row1);
            RectTransform[]       slots1     = GetSlotsForRow(row1);
            // Worked out before CloseSlot changes the list. Example within one row [A, B, C],
            // moving slot 0 to slot 2: the count is 3, so this is false; CloseSlot leaves [B, C];
            // OpenSlot gives [B, C, null]; the null is then set to A, giving [B, C, A].
            bool                  addToEnd   = slot1 == cardViews1.Count;

            TargetCardView card0 = cardViews0[slot0];

            // empty the slot...
            CloseSlot(row0, slot0);

            // If this is NOT the new slot at the end of the list...
            if (!addToEnd)
            {
                OpenSlot(row1, slot1); // ..shift cards to the right..
                cardViews1[slot1]      = card0;
            }
            else
            {
                // Moving to a row with 2 cards at slot 2 appends the card as the third entry,
                // without shifting anything.
                cardViews1.Add(card0);
            }

            SoundLibrary.Instance.PlayFxSound(FxSound.MoveCard);
            // Animate.
            card0.Slot       = slots1[slot1];
            card0.FlyHome(true, duration, LeanTweenType.easeInOutCirc, true, (cardView, slotTransform) =>
            {
                if (callback != null)
                    callback();
            });
        }

        /// <summary>
        /// Removes the card at the slot and moves every later card one slot left over 0.5 s.
        /// Example: [A, B, C] closing slot 0 gives [B, C], with B flying to slot 0 and C to slot 1.
        /// The removed card itself is not moved.
        /// </summary>
        public void CloseSlot(TargetRow row, int slot)
        {
            RectTransform[]      slots     = GetSlotsForRow(row);
            List<TargetCardView> cardViews = GetCardsForRow(row);

            cardViews.RemoveAt(slot);

            for (int cardIdx = slot; cardIdx < cardViews.Count; cardIdx++)       // Now everyone to the right smashes over.
            {
                cardViews[cardIdx].Slot = slots[cardIdx];
                cardViews[cardIdx].FlyHome(true, 0.5f, LeanTweenType.easeInOutCirc, false, null);
            }
        }

        /// <summary>
        /// Inserts a null placeholder at the slot and moves every later card one slot right. The
        /// caller must then put a card into the null entry, as MoveCard does, because the other
        /// methods here read Data from every entry.
        /// </summary>
        public void OpenSlot(TargetRow row, int slot)
        {
            RectTransform[]      slots     = GetSlotsForRow(row);
            List<TargetCardView> cardViews = GetCardsForRow(row);

            cardViews.Insert(slot, null);

            for (int cardIdx = slot; cardIdx < cardViews.Count; cardIdx++)      // Now everyone shift those fingers skyward fellows.
            {
                if ( cardViews[cardIdx] == null ) // There just replaced into the slot this empty card holds.
                    continue;

                cardViews[cardIdx].Slot = slots[cardIdx];
                cardViews[cardIdx].FlyHome(true, 0.5f, LeanTweenType.easeInOutCirc, false, null);
            }
        }

        // ShowdownBoard.

        public void SetupShowdown()
        {
            // Destroys the board art, so it is gone for the rest of this board's life; the layout
            // values are the showdown spacing.
            Destroy( _boardArtLeft );
            Destroy( _boardArtRight );

            _layout.padding.top = 148;
            _layout.spacing     = 172;
        }

        /// <summary>
        /// Reuses a pooled attachment and reactivates it; a new one is instantiated only when the
        /// pool is empty.
        /// </summary>
        ShowdownCardAttachment AllocateShowdownAttachment()
        {
            if (_showdownCardAttachmentPool.Count > 0)
            {
                ShowdownCardAttachment showdownCardAttachment = _showdownCardAttachmentPool.Pop();

                showdownCardAttachment.gameObject.SetActive(true);

                return showdownCardAttachment;
            }

            return Instantiate(_showdownCardAttachmentPrefab);
        }

        /// <summary>
        /// A null argument is skipped, so cards without an attachment are fine. The attachment is
        /// detached from its card before being pooled.
        /// </summary>
        void ReleaseShowdownAttachment(ShowdownCardAttachment attachment)
        {
            if (attachment == null)
                return;

            attachment.transform.SetParent(null);
            attachment.gameObject.SetActive(true);

            _showdownCardAttachmentPool.Push(attachment);
        }

        /// <summary>
        /// Adds an attachment only where the game state has a target for that slot, and never to
        /// Home or Obstacle cards.
        /// </summary>
        private void ShowShowdownCardOptions(TargetRow row, int slot, bool interactable)
        {
            GameState gameState = Session.Instance.GameState;
            TargetState targetState = gameState.GetTargetState(row, slot);

            if (targetState != null)
            {
                // Assumes the row's card list has an entry at every slot the game state reports as
                // holding a target.
                TargetCardView targetCardView = row == TargetRow.Upper ? _upperCards[slot] : _lowerCards[slot];

                if (targetCardView.Data.Type == TargetType.Home || targetCardView.Data.Type == TargetType.Obstacle )
                    return;
                ShowdownCardAttachment attachment = AllocateShowdownAttachment();
                attachment.SetCardStatus(targetState, interactable);
                RectTransform attachmentTransform = attachment.transform as RectTransform;

                // Keeping the pivot at the bottom middle of the attachment, as we position them from the bottom.
                attachmentTransform.pivot = new Vector2(0.5f, 0f);

                // Scaling the attachment so that it is the same size as the target card.
                float scale = (1 / targetCardView.transform.localScale.x);
                // The inverse of the card's x scale cancels that scale once the attachment is
                // parented: with a card at scale 0.8, this gives 1.25.
                attachment.transform.localScale = new Vector3(scale, scale, 1f);
                attachmentTransform.localPosition = Vector3.zero;

                // Because the world position is not kept, the local values set above apply
                // relative to the card.
                attachmentTransform.SetParent(targetCardView.transform, false);
            }
        }

        public void ShowShowdownCardOptions(bool interactable)
        {
            // Visits every slot index up to MaxTargetSlots in both rows; slots without a target
            // state are skipped inside.
            for (int slot = 0; slot < GameState.MaxTargetSlots; ++slot )
            {
                ShowShowdownCardOptions(TargetRow.Upper, slot, interactable);
                ShowShowdownCardOptions(TargetRow.Lower, slot, interactable);
            }
        }

        public void HideShowdownCardOptions()
        {
            for (int cardIdx = 0; cardIdx < _upperCards.Count; cardIdx++)       //  Upper Row
            {
                // Releases only the first attachment found under each card.
                ReleaseShowdownAttachment( _upperCards[cardIdx].GetComponentInChildren<ShowdownCardAttachment>() );
            }

            for (int cardIdx = 0; cardIdx < _lowerCards.Count; cardIdx++)       // Lower Row
            {
                ReleaseShowdownAttachment( _lowerCards[cardIdx].GetComponentInChildren<ShowdownCardAttachment>() );
            }
        }
    }
} // MIMELIO
