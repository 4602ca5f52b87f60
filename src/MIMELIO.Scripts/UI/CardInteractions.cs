/*
 * Turns pointer input on a card into four card-level events. A press, followed by a release that
 * is still over the card and had no hold, fires OnPick. A hold reported by the HoldDetector added
 * in Awake fires OnZoom, and so does a large enough scroll; entering and leaving the card fire
 * OnEnter and OnExit. A press arms _pendingClick and enables the detector, and a hold clears that
 * flag so the later release does not also pick. The scroll and last-zoom state is static, so every
 * card shares one scroll gesture and one zoom timestamp.
 */
using MIMELIO.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MIMELIO.UI
{
    [RequireComponent(typeof(CardView))]
    public class CardInteractions : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler,
        IScrollHandler
    {
        public class CardEvent : UnityEvent<CardView>
        {
        }
    
        public CardEvent OnPick = new CardEvent();
        public CardEvent OnZoom = new CardEvent();
        public CardEvent OnEnter = new CardEvent();
        public CardEvent OnExit = new CardEvent();

        private CardView _cardView;
        private HoldDetector _holdDetector;
        private bool _overCard;
        private bool _pendingClick;
        
        private static float _lastZoom;
        private static float _scrollStart;
        private static float _lastScrollUpdate;
        private static Vector2 _netScroll = Vector2.zero;
        
        private void Awake()
        {
            _cardView = GetComponent<CardView>();
            // Each card gets its own detector here, and OnEnable switches it off until a pointer
            // press turns it on.
            _holdDetector = gameObject.AddComponent<HoldDetector>();
            // The shared zoom time is set to now, so a card that wakes up during a scroll gesture
            // cannot zoom until a new gesture starts.
            _lastZoom = Time.unscaledTime;
        }

        private void OnEnable()
        {
            _holdDetector.OnHold.AddListener(HoldDetected);
            _holdDetector.enabled = false;
        }

        private void OnDisable()
        {
            _holdDetector.OnHold.RemoveListener(HoldDetected);
            _holdDetector.enabled = false;
        }

        private void HoldDetected()
        {
            // Clearing the flag makes the pointer-up that ends this hold return early instead of
            // firing OnPick.
            _pendingClick = false;
            OnZoom.Invoke(_cardView);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pendingClick = true;
            _holdDetector.enabled = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // A release counts as a pick only if the pointer is still over the card and no hold
            // fired since the press.
            if(!_overCard)
            {
                return;
            }

            if(!_pendingClick)
            {
                return;
            }
            OnPick.Invoke(_cardView);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _overCard = true;
            OnEnter.Invoke(_cardView);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _overCard = false;
            OnExit.Invoke(_cardView);
        }

        public void OnScroll(PointerEventData eventData)
        {
            if(eventData.IsScrolling())
            {
                // A new gesture starts when the last scroll event is older than ScrollDelay or the
                // direction flips. Mathf.Sign returns 1 for zero, so an empty total against a
                // delta of -1 also resets, which is harmless.
                if(Time.unscaledTime - _lastScrollUpdate > Constants.ScrollDelay ||
                   Mathf.Abs(Mathf.Sign(_netScroll.y) - Mathf.Sign(eventData.scrollDelta.y)) > Mathf.Epsilon)
                {
                    _netScroll = Vector2.zero;
                    _scrollStart = Time.unscaledTime;
                }

                _lastScrollUpdate = Time.unscaledTime;

                _netScroll += eventData.scrollDelta;

                // Small movements keep adding to the shared total until its vertical size reaches
                // MinScrollThreshold.
                if (Mathf.Abs(_netScroll.y) < Constants.MinScrollThreshold)
                {
                    return;
                }

                // Avoid a frantic double-scroll
                if(_lastZoom < _scrollStart)
                {
                    // Zooming makes _lastZoom later than _scrollStart, so a gesture zooms at most
                    // once until a timeout or a direction flip gives it a new start time.
                    _lastZoom = Time.unscaledTime;
                    OnZoom.Invoke(_cardView);
                }
            }
        }

        /// <summary>
        /// RemoveAllListeners drops only the listeners added at runtime; listeners set in the
        /// inspector on these events stay.
        /// </summary>
        public void DetachAllEvents()
        {
            OnPick.RemoveAllListeners();
            OnZoom.RemoveAllListeners();
            OnEnter.RemoveAllListeners();
            OnExit.RemoveAllListeners();
        }
    }
}
