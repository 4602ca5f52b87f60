/*
 * Turns and scales the zoomed card area to match the physical device orientation, animating with
 * LeanTween. While enabled it subscribes to OrientationService, except when a tutorial exists.
 * Portrait orientations give a quarter turn and a scale of 1.4. Every other orientation rotates it
 * back to 0 at normal scale.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.TutorialScreen;

namespace MIMELIO.UI
{
    public class CardZoomTarget : MonoBehaviour
    {
        private const float animTime = 0.2f;
        [SerializeField]
        private OrientationService _orientationService;

        private readonly Vector3 LandscapeScale = Vector3.one;
        private readonly Vector3 PortraitScale = new Vector3(1.4f, 1.4f, 1);

        /// <summary>
        /// This starts at the enum default, Unknown, so the first enable applies the current device
        /// orientation.
        /// </summary>
        private DeviceOrientation _orientation;

        /// <summary>
        /// Hides the base transform so that LeanTween gets the RectTransform overloads. The cast
        /// throws if the object has no RectTransform.
        /// </summary>
        private new RectTransform transform
        {
            get
            {
                return (RectTransform)base.transform;
            }
        }


        private void OnEnable()
        {
            if (TutorialManager.Exists)
                return;

            if (_orientation == DeviceOrientation.Unknown)
                OrientationChanged(Input.deviceOrientation);

            _orientationService.Subscribe(OrientationChanged);
        }

        private void OnDisable()
        {
            _orientationService.Unsubscribe();
        }

        bool LandscapeOrientation(DeviceOrientation orientation)
        {
            // FaceUp, FaceDown and Unknown also count as landscape.
            return orientation != DeviceOrientation.Portrait
                && orientation != DeviceOrientation.PortraitUpsideDown;
        }

        void OrientationChanged(DeviceOrientation orientation)
        {
            // Repeated reports of the same orientation are ignored, so running tweens are not
            // restarted.
            if (orientation == _orientation)
                return;

            if (LandscapeOrientation(orientation))
                SwitchToLandscape(_orientation, orientation);
            else
                SwitchToPortrait(_orientation, orientation);

            _orientation = orientation;
        }

        void SwitchToPortrait(DeviceOrientation oldOrientation, DeviceOrientation newOrientation)
        {
            LeanTween.cancel(this.gameObject);
            // The direction of the quarter turn depends on which way the screen itself is rotated,
            // and it flips for upside-down portrait.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                RotateTo(newOrientation == DeviceOrientation.Portrait ? 90 : -90);
            else
                RotateTo(newOrientation == DeviceOrientation.Portrait ? -90 : 90);

            ScaleTo(PortraitScale);
        }

        void SwitchToLandscape(DeviceOrientation oldOrientation, DeviceOrientation newOrientation)
        {
            LeanTween.cancel(this.gameObject);

            RotateTo(0);
            ScaleTo(LandscapeScale);
        }

        void RotateTo(float angle)
        {
            // The change is wrapped into the range -180 to 180 so the card turns the short way
            // round. Because eulerAngles.z is reported as 0 to 360, a target of -90 from a current
            // 270 gives -360, which wraps to 0.
            var rotateBy = angle - transform.eulerAngles.z;

            rotateBy = rotateBy > 180 ? rotateBy - 360 : rotateBy;
            rotateBy = rotateBy < -180 ? rotateBy + 360 : rotateBy;

            LeanTween.rotate(transform, rotateBy, animTime);
        }

        void ScaleTo(Vector3 scale)
        {
            LeanTween.scale(transform, scale, animTime);
        }
    }
}
