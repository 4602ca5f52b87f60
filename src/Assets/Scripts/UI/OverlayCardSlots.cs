/*
 * Shows cards in a fixed list of slot RectTransforms set in the inspector. AssignCard parents a
 * card into a slot, activates the slot and scales the card so its height matches the slot's. If
 * the slot has no height yet, a coroutine rescales the card on later frames. Card picks are
 * forwarded through CardPickCallback unless the card is zooming. Clear returns every slotted card
 * to CardViewFactory and hides the slots, whereas HideSlots and HideCard only deactivate slots and
 * leave the cards in place.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using System.Collections;
    using System.Collections.Generic;
    using MIMELIO.View;

    public class OverlayCardSlots : AbstractCardCollectionView
    {
        [System.NonSerialized]
        public CardPickEvent CardPickCallback = new CardPickEvent();

        public class CardPickEvent : UnityEvent<CardView> { }

        public List<RectTransform> Slots { get { return _slots; } }

        [SerializeField]
        private List<RectTransform> _slots;

        protected override void RegisterOneCardEvents(CardInteractions cardInteractions)
        {
            cardInteractions.OnZoom.AddListener(OnCardZoom);
            cardInteractions.OnPick.AddListener(HandleCardPick);
        }

        protected override void UnregisterOneCardEvents(CardInteractions cardInteractions)
        {
            cardInteractions.OnPick.RemoveListener(HandleCardPick);
            cardInteractions.OnZoom.RemoveListener(OnCardZoom);
        }

        public void HideSlots()
        {
            for( int i = 0; i < _slots.Count; i++ ) {
                _slots[i].gameObject.SetActive( false );
            }
        }

        public void Clear()
        {
            for( int i = 0; i < _slots.Count; i++ ) {
                CardView card = _slots[i].GetComponentInChildren<CardView>();
                if( card != null ) {
                    CardViewFactory.FreeDetailCard( card );
                }
                _slots[i].gameObject.SetActive( false );
            }
        }

        public void AssignCard( CardView card, int slotIndex = 0 )
        {
            RectTransform slot = _slots[slotIndex];
            RectTransform cardRT = (RectTransform)card.transform;
            slot.gameObject.SetActive( true );

            // Scale the card up to size.
            float cardHeight = cardRT.rect.height;
            // Uniform scale from height alone: a 300-high slot and a 200-high card give 1.5 on x
            // and y, while z stays 1.
            float sizeRatio = (slot.rect.height / cardHeight);
            // Parented without keeping the world position, then zeroed below so the card sits at
            // the slot's pivot.
            cardRT.SetParent( slot, false );
            card.Slot = slot;
            cardRT.localPosition = Vector3.zero;
            cardRT.localScale = new Vector3( sizeRatio, sizeRatio, 1f );

            // A slot that reports zero height would leave the card at scale 0, so the card is
            // rescaled on later frames.
            if( sizeRatio < Mathf.Epsilon ) {
                StartCoroutine( RecomputeLayoutForCard( card, slotIndex, cardHeight ) );
            }

            card.ShadowEnabled = true;
        }

        // This is a work-around for a known Unity issue: sometimes after instantiating a card and assigning it into a slot,
        // the slot will not report the correct size in the first frame. Over the next few frames it will update. This can be
        // fixed by forcing a second re-layout.
        private IEnumerator RecomputeLayoutForCard( CardView card, int slotIndex, float cardHeight )
        {
            // With a zero card height no usable ratio can be computed, so the retry stops.
            if( cardHeight < Mathf.Epsilon) {
                yield break;
            }

            float sizeRatio = 0f;

            do {
                // Waits one frame per attempt and repeats until the slot reports a non-zero
                // height.
                yield return null;

                RectTransform slot = _slots[ slotIndex ];
                RectTransform cardRT = (RectTransform)card.transform;

                sizeRatio = slot.rect.height / cardHeight;
                cardRT.localScale = new Vector3( sizeRatio, sizeRatio, 1f );
            } while( sizeRatio < Mathf.Epsilon );
        }

        public void HideCard( int slotIndex )
        {
            _slots[ slotIndex ].gameObject.SetActive( false );
        }

        private void HandleCardPick( CardView card )
        {
            // Picks on a zooming card are dropped rather than passed to listeners.
            if( card.Zooming ) return;
            CardPickCallback.Invoke( card );
        }
    }
}
