/*
 * Base for card visuals. It manages the glow, which shows either the highlight color or the shadow
 * color, and tweens cards between RectTransforms inside FlyingCardSpace's flying layer using
 * LeanTween. Zoom flies the card to a shared zoom target behind a fading shade and locks
 * ViewSequencer; Unzoom flies it back, and UnzoomEnd releases the lock, so each Zoom needs a
 * matching Unzoom. For low-detail cards, a subclass supplies a detail card that flies in while
 * this one fades out, and its zoom events are passed on through this card's CardInteractions.
 * Clear resets the view state.
 */
using System;
using TMPro;
using MIMELIO.Core;
using MIMELIO.Flow;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Data;
using MIMELIO.AssetList;
using Object = UnityEngine.Object;

namespace MIMELIO.View
{
    public abstract class CardView : MonoBehaviour
    {
        public const float ZoomTime = 0.6f;
        private const float UnzoomTime = 0.4f;
        private const float ZoomShadeAlpha = 0.8f;

        [SerializeField]
        protected bool _isHighDetailCard;

        [SerializeField]
        protected TextMeshProUGUI _titleText;

        [SerializeField]
        protected TextMeshProUGUI _typeText;

        [SerializeField]
        protected TextMeshProUGUI _descText;

        [SerializeField]
        protected TextMeshProUGUI _deckNameText;

        [SerializeField]
        protected Image _artwork;

        [SerializeField]
        protected Image _glow;

        [SerializeField]
        protected Color _shadowColor = new Color(0.0f, 0.0f, 0.0f, 0.375f);

        private bool _shadowEnabled;
        private bool _highlightEnabled;
        private Color _highlightColor = Color.white;
        private RectTransform _slot;
        
        /// <summary>
        /// Stays null unless a subclass's CreateDetailCard fills it; Zoom and Unzoom check for null
        /// before using it.
        /// </summary>
        protected CardView _detailCard;
        
        /// <summary>
        /// Holds a showdown attachment that Zoom moves out of the card and Unzoom puts back.
        /// </summary>
        private RectTransform _ignoreZoomAttachment;

        public bool ShadowEnabled
        {
            get
            {
                return _shadowEnabled;
            }
            set
            {
                _shadowEnabled = value;
                UpdateGlow();
            }
        }

        public bool HighlightEnabled
        {
            get
            {
                return _highlightEnabled;
            }
            set
            {
                _highlightEnabled = value;
                UpdateGlow();
            }
        }

        public Color HighlightColor
        {
            get
            {
                return _highlightColor;
            }
            set
            {
                _highlightColor = value;
                UpdateGlow();
            }
        }

        /// <summary>
        /// True from the start of Zoom until the delayed end of Unzoom.
        /// </summary>
        public bool Zooming { get; protected set; }
        public bool Selected { get; protected set; }
        public bool Hovered { get; protected set; }
        public bool Focused { get; set; }
        public RectTransform Slot { get { return _slot; } set { _slot = value; } }
        public bool HighlightOnHover { get; set; }
        public RectTransform HighlightLayer { get; set; }
        public FocusLayer FocusLayer { get; set; }
        public CardView DetailCard { get { return _detailCard; } }
        public bool IsHighDetailCard { get { return _isHighDetailCard; } }

        public void Clear()
        {
            ReleaseBundleAssets();
            _shadowEnabled = false;
            _highlightEnabled = false;
            UpdateGlow();
            Zooming = false;
            HighlightOnHover = false;
            Hovered = false;
            Selected = false;
            HighlightLayer = null;
        }

        public void ReleaseBundleAssets()
        {
            // Unity's object check also returns early when the image has been destroyed.
            if(!_artwork)
            {
                return;
            }
            _artwork.sprite = null;
        }

        public void FitToParent()
        {
            var rt = transform as RectTransform;
            var parentRT = transform.parent as RectTransform;
            rt.localPosition = Vector2.zero;
            // Uses one uniform scale from the height ratio; for example, a 300-high parent and a
            // 600-high card give 0.5. The card's height must not be zero.
            var scaleRatio = parentRT.rect.height / rt.rect.height;
            transform.localScale = new Vector3(scaleRatio, scaleRatio, 1.0f);
            transform.rotation = parentRT.rotation;
        }

        public void FlyHome(bool parentToHome = true, float duration = 0.75f, LeanTweenType tween = LeanTweenType.linear, bool sendToFront = false, Action<CardView, RectTransform> callback = null)
        {
            // The slot is the destination, and parentToHome is passed as FlyTo's raycast flag, so
            // true reparents the card into the slot when it lands.
            FlyTo(Slot, parentToHome, duration, tween, sendToFront, callback);
        }

        public void FlyTo(RectTransform destination, bool raycast = true, float duration = 0.75f, LeanTweenType easeType = LeanTweenType.linear, bool popToTop = false, Action<CardView, RectTransform> onFinish = null)
        {
            var cardRT = transform as RectTransform;
            // The duration is scaled by the app's animation scale but kept at 0.05 seconds or
            // more; a scale of 0 gives 0.05.
            var dur = Mathf.Max(AppManager.Instance.AnimationScale * duration, 0.05f);
            var targetRotation = destination.eulerAngles.z - transform.eulerAngles.z;
            // The angle difference is wrapped into -180 to 180; for example, destination 350 and
            // card 10 give 340, which becomes -20.
            targetRotation = targetRotation > 180.0f ? targetRotation - 360.0f : targetRotation;
            targetRotation = targetRotation < -180.0f ? targetRotation + 360.0f : targetRotation;
            ShadowEnabled = true;
            // Keeping world space means the card starts its flight from where it is on screen.
            // popToTop then puts it in front of or behind the other flying cards.
            transform.SetParent(FlyingCardSpace.Instance.FlyingCardLayer, true);
            if(popToTop)
            {
                transform.SetAsLastSibling();
            }
            else
            {
                transform.SetAsFirstSibling();
            }
            // This cancels every tween tied to this object, including the landing call of an
            // earlier FlyTo, so a new flight replaces the previous one's reparent and callback.
            LeanTween.cancel(gameObject);
            LeanTween.move(cardRT, FitPositionToDestination(destination), dur).setEase(easeType);
            LeanTween.rotate(cardRT, targetRotation, dur);
            LeanTween.scale(cardRT, FitScaleToDestination(destination), dur).setEase(easeType);
            // A landing call is scheduled only when there is something to do. With raycast, the
            // card is reparented into the destination and centered there.
            if(onFinish != null || raycast)
            {
                LeanTween.delayedCall(gameObject, dur, () =>
                {
                    if(raycast)
                    {
                        cardRT.SetParent(destination, true);
                        cardRT.localPosition = Vector3.zero;
                    }

                    if(onFinish != null)
                    {
                        onFinish(this, destination);
                    }
                });
            }
        }

        public void Zoom(Action<CardView, RectTransform> callback = null)
        {
            // The lock is released only in UnzoomEnd, after the matching Unzoom.
            ViewSequencer.Instance.LockState("Card Zoom");
            Zooming = true;
            var animTime = AppManager.Instance.AnimationScale * ZoomTime;
            var cardLayer = FlyingCardSpace.Instance;
            var showDownCardAtt = gameObject.GetComponentInChildren<ShowdownCardAttachment>();
            if (showDownCardAtt)
            {
                _ignoreZoomAttachment = showDownCardAtt.transform as RectTransform;
                // Moving the attachment to the parent in world space leaves it in place instead of
                // flying with the card.
                _ignoreZoomAttachment.SetParent(transform.parent,
                    true); //keep true so attachment local scale can be changed without losing the attachment
            }

            // A high-detail card passes the callback to its own flight; otherwise the callback
            // goes to the detail card's flight below.
            if (_isHighDetailCard)
                FlyTo(cardLayer.ZoomTarget, true, animTime, LeanTweenType.easeOutCirc, true, callback);
            else
                FlyTo(cardLayer.ZoomTarget, true, animTime, LeanTweenType.easeOutCirc, true);

            var zoomShade = FlyingCardSpace.Instance.ZoomShade;
            zoomShade.gameObject.SetActive(true);
            LeanTween.cancel(zoomShade.gameObject);
            LeanTween.alpha(zoomShade, ZoomShadeAlpha, animTime);
            HighlightEnabled = false;

            // Low-detail path: this card fades out through its CanvasGroup, while the detail card
            // starts in the slot, fitted to it, flies to the zoom target and passes its zoom
            // events back here.
            if(!_isHighDetailCard)
            {
                CreateDetailCard();

                if(_detailCard != null)
                {
                    var cg = GetComponent<CanvasGroup>();
                    LeanTween.alphaCanvas(cg, 0.0f, animTime).setEase(LeanTweenType.easeOutCirc);
                    _detailCard.transform.SetParent(Slot);
                    _detailCard.FitToParent();
                    _detailCard.FlyTo(cardLayer.ZoomTarget, true, animTime, LeanTweenType.easeOutCirc, false, callback);
                    _detailCard.GetComponent<CardInteractions>().OnZoom.AddListener(OnDetailCardZoom);
                }
            }
        }

        private void OnDetailCardZoom(CardView detailCard)
        {
            // Events from any other detail card are ignored, so a detail card that was replaced or
            // freed cannot trigger this card's OnZoom.
            if(detailCard == _detailCard)
            {
                GetComponent<CardInteractions>().OnZoom?.Invoke(detailCard);
            }
        }

        public void Unzoom(Action doneCallback)
        {
            var animTime = AppManager.Instance.AnimationScale * UnzoomTime;
            // With raycast false, FlyTo does not reparent; UnzoomEnd chooses the final parent.
            // Start no other flight on this card until it lands, because FlyTo cancels the pending
            // UnzoomEnd that unlocks the sequencer.
            FlyTo(Slot, false, animTime, LeanTweenType.easeInCirc, true, UnzoomEnd);
            var shade = FlyingCardSpace.Instance.ZoomShade;
            LeanTween.cancel(shade.gameObject);
            LeanTween.alpha(shade, 0.0f, animTime);
            // This call is not tied to the card's object, so a later FlyTo does not cancel it.
            // After the animation time it restores the attachment, hides the shade, runs
            // doneCallback and clears Zooming.
            LeanTween.delayedCall(animTime, () =>
            {
                if(_ignoreZoomAttachment != null)
                {
                    _ignoreZoomAttachment.SetParent(transform,
                        true);
                    _ignoreZoomAttachment = null;
                }

                shade.gameObject.SetActive(false);
                doneCallback();
                Zooming = false;
            });
            // High-detail cards, and cards with no detail card, have nothing else to restore.
            if(_isHighDetailCard || _detailCard == null)
            {
                return;
            }
            var cg = GetComponent<CanvasGroup>();
            LeanTween.alphaCanvas(cg, 1.0f, animTime).setEase(LeanTweenType.easeInCirc);
            _detailCard.FlyTo(Slot, false, animTime, LeanTweenType.easeInCirc);
            _detailCard.GetComponent<CardInteractions>().OnZoom.RemoveListener(OnDetailCardZoom);
            // The detail card is returned through the subclass only after it has flown back over
            // the slot.
            LeanTween.delayedCall(animTime, DestroyDetailCard);
        }

        private void UnzoomEnd(CardView card, RectTransform destination)
        {
            // A focused card lands highlighted on its FocusLayer, and a hovered card stays in the
            // flying layer. Any other card goes back to its slot, and the lock is released in
            // every case.
            if(Focused)
            {
                HighlightEnabled = true;
                transform.SetParent(FocusLayer.transform);
            }
            else if(!Hovered)
            {
                transform.SetParent(Slot);
            }
            ViewSequencer.Instance.UnlockState();
        }

        public void Hover()
        {
        }

        public void UnHover()
        {
        }

        public virtual void Select()
        {
            Selected = true;
        }

        public virtual void UnSelect()
        {
            Selected = false;
            // Only a card that is not hovered returns to its slot and, when HighlightOnHover is
            // set, loses its hover highlight.
            if(!Hovered)
            {
                if (HighlightOnHover)
                {
                    HighlightEnabled = false;
                }
                transform.SetParent(Slot);
            }
        }

        private static Vector2 FitPositionToDestination(RectTransform target)
        {
            var rootRT = FlyingCardSpace.Instance.FlyingCardLayer;
            var rootPos = rootRT.position;
            var targetPos = target.position;
            var rootScale = rootRT.lossyScale;
            // Converts the target's world position into the flying layer's local units by dividing
            // the offset by its scale, ignoring rotation. For example, layer at (100, 0) with
            // scale 2 and target at (300, 50) gives (100, 25).
            return new Vector3((targetPos.x - rootPos.x) / rootScale.x, (targetPos.y - rootPos.y) / rootScale.y);
        }

        private Vector3 FitScaleToDestination(RectTransform target)
        {
            var rootRT = FlyingCardSpace.Instance.FlyingCardLayer;
            var rootScale = rootRT.lossyScale;
            var cardRT = transform as RectTransform;
            // The height ratio is corrected for the difference in world scale. For example, a
            // target 800 high and a card 400 high give 2, and a target scale of 1 against a layer
            // scale of 0.5 doubles that to 4.
            var scaleRatio = target.rect.height / cardRT.rect.height;
            scaleRatio *= target.lossyScale.y / rootScale.y;
            return new Vector3(scaleRatio, scaleRatio, 1.0f);
        }

        protected void UpdateGlow()
        {
            if(_glow == null)
            {
                return;
            }

            // The glow is visible if either flag is set, and the highlight color wins when both
            // are on.
            _glow.gameObject.SetActive(_highlightEnabled || _shadowEnabled);

            if(_highlightEnabled)
            {
                _glow.color = _highlightColor;
            }
            else if(_shadowEnabled)
            {
                _glow.color = _shadowColor;
            }
            else
            {
                _glow.gameObject.SetActive(false);
            }
        }

        public virtual void ShowFront()
        {

        }

        public virtual void ShowBack()
        {

        }

        public virtual void FlipToFront(System.Action flipEnd, bool interruptible)
        {

        }

        public virtual void FlipToBack(System.Action flipEnd, bool interruptible)
        {

        }

        /// <summary>
        /// The base creates nothing, so _detailCard stays null and Zoom skips the detail-card path.
        /// </summary>
        protected virtual void CreateDetailCard()
        {

        }

        protected virtual void DestroyDetailCard()
        {

        }
    }
}
