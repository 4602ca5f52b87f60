using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MIMELIO.UI {
    // ensure that selectable items energe from our deselect mishegoss
    // in the same state they entered  
    [RequireComponent(typeof(Selectable))]
    public class ForceDeselector : MonoBehaviour, ISelectHandler {
        public void OnSelect(BaseEventData eventData) {
            StartCoroutine(Deselect());
        }

        private System.Collections.IEnumerator Deselect() {
            // Wait one frame so the selection has completed before it is cleared.
            yield return null;
            // Only clear if nothing else has taken the selection during that frame.
            if (EventSystem.current.currentSelectedGameObject == gameObject) {
                // A synthetic pointer exit resets the highlight, so the selectable leaves in the
                // state it entered.
                GetComponent<Selectable>().OnPointerExit(new PointerEventData(EventSystem.current));
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
