/*
 * Base component for overlays: exposes a sound set in the inspector and a public show callback,
 * plus Cleanup, which asks the shared OverlayManager to hide this overlay.
 */
namespace MIMELIO.UI
{
    using UnityEngine;
    using MIMELIO.Core;
    using MIMELIO.Sound;

    public class Overlay : MonoBehaviour
    {
        [SerializeField]
        protected FxSound _overrideSound;

        public MIMELIO.Sound.FxSound OverrideSound { get { return _overrideSound; } }

        public System.Action OnShow;

        protected OverlayManager _overlayManager;

        public virtual void Cleanup()
        {
            OverlayManager.Instance.HideOverlay( this );
        }
    }
}
