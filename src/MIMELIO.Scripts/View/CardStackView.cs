/*
 * Draws a pile as one visible top card plus a shadow whose offset grows with the card count.
 * Initialize, AddCard and RemoveCard reparent the new top card into this object with unit scale
 * and no shadow. AddCard hides the old top, and RemoveCard shows the new top and returns the old
 * one to the caller. Only the CardCount setter shows or hides the shadow object; the other methods
 * only move it.
 */
using UnityEngine;

namespace MIMELIO.View
{
    public class CardStackView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _shadow;

        [SerializeField]
        private float _bottomShadow = -1.0f;

        [SerializeField]
        private float _sideShadow = -0.5f;

        private int _cardCount;

        public int CardCount
        {
            get
            {
                return _cardCount;
            }
            set
            {
                // Setting the current value again does nothing, so the shadow is not toggled or
                // moved.
                if(value == _cardCount)
                {
                    return;
                }

                // The shadow appears only when the count goes from zero to a positive value; any
                // count of zero or less hides it.
                if(_cardCount == 0 && value > 0)
                {
                    ShowStack();
                }
                else if(value <= 0)
                {
                    HideStack();
                }
                _cardCount = value;  
                UpdateShadow();
            }
        }

        private CardView _topCard;

        private void UpdateShadow()
        {
            // The offset is proportional to the count; with the defaults, 4 cards give a ratio of
            // 2 and an offset of (-1, -2).
            var shadowRatio = _cardCount * 0.5f;
            _shadow.anchoredPosition = new Vector2(_sideShadow * shadowRatio, _bottomShadow * shadowRatio);
        }

        protected virtual void ShowStack()
        {
            _shadow.gameObject.SetActive(true);
        }

        protected virtual void HideStack()
        {
            _shadow.gameObject.SetActive(false);
        }

        public void Initialize(CardView top, int stackSize)
        {
            _topCard = top;
            // The count is set directly, bypassing the setter, so the shadow's visibility is not
            // changed here.
            _cardCount = stackSize;
            top.transform.SetParent(transform, false);
            top.transform.localScale = Vector2.one;
            top.ShadowEnabled = false;
            UpdateShadow();
        }

        public void AddCard(CardView newTop)
        {
            // The previous top is only deactivated, not destroyed, and it stays a child of the
            // stack.
            _topCard.gameObject.SetActive(false);
            _topCard = newTop;
            _cardCount++;
            newTop.transform.SetParent(transform, false);
            newTop.transform.localScale = Vector2.one;
            newTop.transform.localPosition = Vector2.zero;
            newTop.ShadowEnabled = false;
            UpdateShadow();
        }

        public CardView RemoveCard(CardView newTop)
        {
            var oldTop = _topCard;
            _topCard = newTop;
            _cardCount--;
            UpdateShadow();
            newTop.transform.SetParent(transform, false);
            newTop.transform.localScale = Vector2.one;
            // Sibling index 1 puts the new top second among the stack's children, right after the
            // first one.
            newTop.transform.SetSiblingIndex(1);
            newTop.gameObject.SetActive(true);
            newTop.ShadowEnabled = false;
            return oldTop;
        }
    }
}
