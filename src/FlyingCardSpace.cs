/*
 * Gives scene-wide access to three layout targets set in the inspector: the layer that flying
 * cards use, the zoom target and the zoom shade. The instance that woke most recently becomes
 * Instance.
 */
using UnityEngine;

namespace MIMELIO.View
{
    public class FlyingCardSpace : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _flyingCardLayer;

        [SerializeField]
        private RectTransform _zoomTarget;

        [SerializeField]
        private RectTransform _zoomShade;

        public static FlyingCardSpace Instance
        {
            get;
            private set;
        }

        public RectTransform FlyingCardLayer
        {
            get { return _flyingCardLayer; }
        }

        public RectTransform ZoomTarget
        {
            get { return _zoomTarget; }
        }

        public RectTransform ZoomShade
        {
            get { return _zoomShade; }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clears Instance only if it still points here, so destroying an older object does not
            // unset a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
