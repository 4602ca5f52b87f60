/*
 * Fires OnHold once the component has stayed enabled for Constants.HoldInterval seconds of
 * unscaled time. Enabling it starts the timer, and pointer up or pointer exit disable it, which
 * cancels the hold.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MIMELIO.UI {
    public class HoldDetector : MonoBehaviour, IPointerUpHandler, IPointerExitHandler {
        public class HoldEvent : UnityEngine.Events.UnityEvent { }

        private float _holdStart;

        public HoldEvent OnHold = new HoldEvent();

        private void OnEnable() {
            // Unscaled time keeps the hold length the same whatever Time.timeScale is.
            _holdStart = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData) {
            enabled = false;
        }

        public void OnPointerExit(PointerEventData eventData) {
            enabled = false;
        }

        public void Update() {
            if (Time.unscaledTime - _holdStart >= Constants.HoldInterval) {
                OnHold.Invoke();
                enabled = false;
            }
        }
    }
}
