/*
 * Draws an animated highlight around a target UI element. Several bands centered on it repeatedly
 * grow from the target's size plus a margin by a fixed growth while fading out, each starting a
 * little later than the one before. SetTarget stores target and color, positions the box,
 * activates it and starts the bands. Update re-reads the target every frame and restarts the
 * animation when its position or size changed. ClearTarget cancels the tweens, hides the bands and
 * deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.TutorialScreen
{
    public class BoxHighlight : MonoBehaviour
    {
        /// <summary>
        /// Order matches the array filled by GetWorldCorners: bottom-left, top-left, top-right,
        /// bottom-right.
        /// </summary>
        private enum Corner
        {
            SW,
            NW,
            NE,
            SE
        }

        // -------------------------------------------------------------------------
        #region Serialized fields

        [SerializeField] private List<RectTransform> _bands;
        /// <summary>
        /// Parallel to _bands: same count and order, indexed together.
        /// </summary>
        [SerializeField] private List<Image> _bandImages;

        [SerializeField] private float _animTime = 1.5f;
        [SerializeField] private float _startMargin = 4.0f;
        [SerializeField] private float _growth = 80.0f;

        #endregion

        // -------------------------------------------------------------------------
        #region Internal data

        Vector3[] _corners = new Vector3[4];
        Vector2 _startSize;
        Vector2 _endSize;
        RectTransform _target;
        Color _color;

        #endregion

        // -------------------------------------------------------------------------
        #region Unity lifecycle

        void OnDisable()
        {
            StopAnimations();
        }

        void OnDestroy()
        {
            StopAnimations();
        }

        #endregion

        void StopAnimations()
        {
            var offColor = _color;
            offColor.a = 0.0f;
            for (int i = 0; i < _bands.Count; i++)
            {
                // Cancelling by GameObject also drops the delayed band starts bound to it in
                // StartAnimation.
                LeanTween.cancel(_bands[i].gameObject);
                _bandImages[i].color = offColor;
            }
        }

        void StartBand(RectTransform band, Image image)
        {
            if (band == null)
            {
                return;
            }

            band.sizeDelta = _startSize;
            // A repeat count of -1 loops the tween indefinitely.
            LeanTween.size(band, _endSize, _animTime).setEaseInCirc().setRepeat(-1);
            var newColor = image.color;
            newColor.a = 1.0f;
            image.color = newColor;
            LeanTween.alpha(band, 0.0f, _animTime).setEaseInCirc().setRepeat(-1);
        }

        public void SetTarget(Transform target, Color color)
        {
            // Throws InvalidCastException when target is not a RectTransform.
            SetTarget((RectTransform)target, color);
        }
        public void SetTarget(RectTransform target, Color color)
        {
            _target = target;
            _color = color;
            UpdatePosition();
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            StartAnimation();
        }

        private void UpdatePosition()
        {
            _target.GetWorldCorners(_corners);
            var oldPos = transform.position;
            var oldStart = _startSize;
            var oldEnd = _endSize;

            // Center: x from the top edge's midpoint, y from the left edge's midpoint.
            transform.position = new Vector3(
                (_corners[(int)Corner.NE].x + _corners[(int)Corner.NW].x) * 0.5f,
                (_corners[(int)Corner.SW].y + _corners[(int)Corner.NW].y) * 0.5f);

            // World size divided by lossy scale gives local units, plus the margin. A
            // 200-unit-wide target at scale 2 with margin 4 gives width 104, and growth 80 makes
            // the end width 184.
            _startSize = new Vector2(
                (_corners[(int)Corner.NE].x - _corners[(int)Corner.NW].x) / transform.lossyScale.x + _startMargin,
                (_corners[(int)Corner.NW].y - _corners[(int)Corner.SW].y) / transform.lossyScale.y + _startMargin);
            _endSize = new Vector2(
                _startSize.x + _growth,
                _startSize.y + _growth);

            // Restarting only on change keeps the bands from resetting every frame.
            if (oldPos != transform.position || oldStart != _startSize || oldEnd != _endSize)
            {
                StartAnimation();
            }
        }

        private void StartAnimation()
        {
            StopAnimations();
            // Stagger between band starts: 1.5 s over 3 bands starts them at 0, 0.5 and 1.0 s.
            var offset = _animTime / _bands.Count;
            for (int i = 0; i < _bands.Count; i++)
            {
                var band = _bands[i];
                var image = _bandImages[i];
                var offColor = _color;
                offColor.a = 0.0f;
                image.color = offColor;
                if (i == 0)
                {
                    StartBand(band, image);
                }
                else
                {
                    LeanTween.delayedCall(band.gameObject, offset * i, () =>
                    {
                        StartBand(band, image);
                    });
                }

            }
        }

        void Update()
        {
            if (_target != null)
            {
                UpdatePosition();
            }
        }

        public void ClearTarget(Transform target)
        {
            // Only the current target can clear the box; ClearAnyTarget passes the current one, so
            // it always clears.
            if (_target != target)
            {
                return;
            }

            _target = null;
            StopAnimations();

            gameObject.SetActive(false);
        }

        public void ClearAnyTarget()
        {
            ClearTarget(_target);
        }
    }
}
