/*
 * Base view for character feature cards that store front and back type text, description and art,
 * and copy one set into the card's shared text and image fields. A flip scales the card's width to
 * zero, swaps the face at that point, scales it back, and then calls the caller's callback from
 * EndFlip, or from Interrupt when an interruptible flip is cut short by any input. Subclasses fill
 * the front and back fields before showing a face.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using MIMELIO.Core;
using MIMELIO.UI;

namespace MIMELIO.View
{
    public abstract class CharFeatureCardView : CardView
    {
        public abstract bool IsTwoSided { get; }

        /// <summary>
        /// Times are in seconds; FlipTime is multiplied by AppManager's AnimationScale, while the
        /// hold times are not.
        /// </summary>
        private const float FlipTime = 0.25f;
        private const float PreHoldTime = 2.2f;
        private const float PostHoldTime = 2.2f;

        protected string _frontType;
        protected string _frontDesc;
        protected Sprite _frontArt;

        protected string _backType;
        protected string _backDesc;
        protected Sprite _backArt;

        /// <summary>
        /// Callback, flags and tween ids of the latest flip; starting another flip overwrites them,
        /// so Interrupt and EndFlip act only on that flip.
        /// </summary>
        private Action _endFlipCallback;

        private int _firstHalfAnim;
        private int _lastHalfAnim;
        private int _endCall;
        private bool _interruptible;

        #region Card state

        public bool IsFrontShowing
        {
            get;
            protected set;
        }

        #endregion

        #region Methods

        #region Appearance changes

        public override void ShowFront()
        {
            _typeText.text = _frontType;
            _descText.text = _frontDesc;
            _artwork.sprite = _frontArt;
            
            IsFrontShowing = true;
        }

        public override void ShowBack()
        {
            _typeText.text = _backType;
            _descText.text = _backDesc;
            _artwork.sprite = _backArt;

            IsFrontShowing = false;
        }

        /// <summary>
        /// A delayed flip waits PreHoldTime before turning and PostHoldTime after, so with
        /// AnimationScale 1 the face swaps at 2.45 s and the callback fires at 4.9 s.
        /// </summary>
        public override void FlipToFront(Action flipEnd, bool interruptible = false)
        {
            Flip(ShowFront, flipEnd, true, interruptible);
        }

        public override void FlipToBack(Action flipEnd, bool interruptible = false)
        {
            Flip(ShowBack, flipEnd, true, interruptible);
        }

        /// <summary>
        /// Starts turning at once; with AnimationScale 1 the face swaps at 0.25 s and the callback
        /// fires at 0.5 s.
        /// </summary>
        public void FlipToFrontImmediate(Action flipEnd, bool interruptible = false, bool playSound = true)
        {
            Flip(ShowFront, flipEnd, false, interruptible);
        }

        public void FlipToBackImmediate(Action flipEnd, bool interruptible = false, bool playSound = true)
        {
            Flip(ShowBack, flipEnd, false, interruptible);
        }

        private void Flip(Action appearanceSwap, Action flipEnd, bool delay, bool interruptible)
        {
            RectTransform trans = transform as RectTransform;
            // The current x scale is treated as the resting scale for both axes, so the card
            // finishes with equal x and y scale.
            float scale = trans.localScale.x;
            float flipTime = FlipTime * AppManager.Instance.AnimationScale;

            _endFlipCallback = flipEnd;
            _interruptible = interruptible;

            if (delay)
            {
                // Both halves are queued now; the second is delayed until the first ends, and the
                // face swap runs when the first completes.
                _firstHalfAnim = LeanTween.scale(trans, new Vector3(0f, scale, 1f), flipTime).
                                          setDelay(PreHoldTime). setOnComplete(appearanceSwap).id;
                _lastHalfAnim  = LeanTween.scale(trans, new Vector3(scale, scale, 1f), flipTime).
                                          setDelay(PreHoldTime + flipTime).id;
                _endCall       = LeanTween.delayedCall(PreHoldTime + PostHoldTime + flipTime * 2f, EndFlip).id;
            }
            else
            {
                _firstHalfAnim = LeanTween.scale(trans, new Vector3(0f, scale, 1f), flipTime).
                                          setOnComplete(appearanceSwap).id;
                _lastHalfAnim = LeanTween.scale(trans, new Vector3(scale, scale, 1f), flipTime).
                                          setDelay(flipTime).id;
                _endCall = LeanTween.delayedCall(flipTime * 2f, EndFlip).id;
            }

            // Any input then calls Interrupt, which ends the flip early.
            if (interruptible)
            {
                AnyInputCatcher.Instance.RegisterListener(Interrupt);
            }
        }

        public void Interrupt()
        {
            AnyInputCatcher.Instance.UnregisterListener(Interrupt);

            // If the first half is still running, it is cancelled with its completion callback
            // invoked, so the face still swaps.
            if (LeanTween.descr(_firstHalfAnim) != null)
            {
                LeanTween.cancel(_firstHalfAnim, true);
            }

            LeanTween.cancel(_lastHalfAnim);

            LeanTween.cancel(_endCall); 

            // The y scale is never animated, so it gives back the resting x scale.
            float yScale = transform.localScale.y;
            transform.localScale = new Vector3(yScale, yScale, 1f);
            _endFlipCallback();
        }

        public void EndFlip()
        {
            // Only interruptible flips registered the listener, so only they remove it here.
            if (_interruptible)
            {
                AnyInputCatcher.Instance.UnregisterListener(Interrupt);
            }

            _endFlipCallback();
        }

        #endregion

        #endregion
    }
}
