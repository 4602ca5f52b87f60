/*
 * Base for views whose child objects carry CardInteractions. Enabling the view wires each child's
 * events through the subclass hooks, and disabling unwires them. It also provides shared zoom
 * handling: only one card is zoomed at a time, and IsZooming blocks re-entry while an animation
 * runs. CanZoom stays off from the start of a zoom until its unzoom completes. Once zoomed, a
 * listener on AnyInputCatcher unzooms on the next input, and an active tutorial both gates and
 * observes zooms.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MIMELIO.View;

namespace MIMELIO.UI
{
    public abstract class AbstractCardCollectionView : MonoBehaviour
    {
        public virtual bool CanHover { get; set; }
        public virtual bool CanZoom { get; set; }
        public virtual bool CanPick { get; set; }
        public virtual bool IsZooming { get; set; }

        protected virtual void OnEnable()
        {
            RegisterAllCardEvents();
        }

        protected virtual void OnDisable()
        {
            UnregisterAllCardEvents();
        }

        public virtual void RegisterAllCardEvents()
        {
            // GetComponentsInChildren skips inactive children by default, so cards that are
            // inactive here are not registered.
            var cardInteractions = GetComponentsInChildren<CardInteractions>();
            for (var i = 0; i < cardInteractions.Length; ++i)
            {
                RegisterOneCardEvents(cardInteractions[i]);
            }
        }

        public virtual void UnregisterAllCardEvents()
        {
            var cardInteractions = GetComponentsInChildren<CardInteractions>();
            for (var i = 0; i < cardInteractions.Length; ++i)
            {
                UnregisterOneCardEvents(cardInteractions[i]);
            }
        }

        protected abstract void RegisterOneCardEvents(CardInteractions cardInteractions);
        protected abstract void UnregisterOneCardEvents(CardInteractions cardInteractions);
        
        protected Dictionary<CardInteractions.CardEvent, UnityAction<CardView>> _cardEvents =
            new Dictionary<CardInteractions.CardEvent, UnityAction<CardView>>();
        /// <summary>
        /// Non-null from the start of a zoom until its unzoom animation finishes.
        /// </summary>
        protected CardView _zoomedCard = null;

        protected virtual void OnCardZoom(CardView card)
        {
            if (card == null)
            {
                return;
            }

            if (IsZooming)
            {
                return;
            }

            // While a tutorial exists, zooming is allowed only when it is waiting for one.
            if (MIMELIO.TutorialScreen.TutorialManager.Exists && !MIMELIO.TutorialScreen.TutorialManager.Instance.WaitingForZoom)
            {
                return;
            }

            // With a card already zoomed, tapping it again, or its detail card when the zoomed one
            // is not high-detail, unzooms; taps on other cards are ignored.
            if (_zoomedCard != null)
            {
                if (_zoomedCard == card || (!_zoomedCard.IsHighDetailCard && _zoomedCard.DetailCard == card))
                {
                    OnCardUnzoom();
                }

                return;
            }

            if (!CanZoom)
            {
                return;
            }

            // The flags are set before the animation so input during it is ignored. The unzoom
            // listener is registered only after the animation ends.
            IsZooming = true;
            CanZoom = false;
            _zoomedCard = card;
            card.Zoom((cardView, destination) =>
            {
                if (MIMELIO.TutorialScreen.TutorialManager.Exists && MIMELIO.TutorialScreen.TutorialManager.Instance.Trigger(
                        TutorialTrigger.Zoom))
                {
                    MIMELIO.TutorialScreen.TutorialManager.Instance.RegisterZoomedCard(cardView);
                }

                IsZooming = false;
                var inputCatcher = AnyInputCatcher.Instance;
                inputCatcher.RegisterListener(OnCardUnzoom);
            });
        }

        protected virtual void OnCardUnzoom()
        {
            if (_zoomedCard == null)
            {
                return;
            }

            if (IsZooming)
            {
                return;
            }

            // The listener is removed before unzooming so input during the animation cannot start
            // a second unzoom.
            var inputCatcher = AnyInputCatcher.Instance;
            inputCatcher.UnregisterListener(OnCardUnzoom);
            IsZooming = true;
            _zoomedCard.Unzoom(() =>
            {
                if (MIMELIO.TutorialScreen.TutorialManager.Exists)
                {
                    // The tutorial is told which card to drop before _zoomedCard is cleared below.
                    MIMELIO.TutorialScreen.TutorialManager.Instance.UnregisterZoomedCard(_zoomedCard);
                    MIMELIO.TutorialScreen.TutorialManager.Instance.Trigger(TutorialTrigger.Unzoom);
                }

                _zoomedCard = null;
                IsZooming = false;
                CanZoom = true;
            });
        }
    }
}
