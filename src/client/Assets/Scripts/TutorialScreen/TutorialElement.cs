/*
 * Registers this element's RectTransform under its key with the TutorialManager while enabled,
 * unregisters it when disabled, and reports clicks as a Click trigger. Without a manager it
 * removes itself on enable and does nothing on disable or click.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIMELIO.TutorialScreen
{
    public class TutorialElement : MonoBehaviour, IPointerClickHandler
    {
        // -------------------------------------------------------------------------
        #region Serialized fields

        [SerializeField] private string _key;

        #endregion

        // -------------------------------------------------------------------------
        #region Unity lifecycle

        private void OnEnable()
        {
            if (!TutorialManager.Exists)
            {
                // Removes only this component, not the GameObject; the return skips registration.
                Destroy(this);
                return;
            }
            // The cast throws unless the element sits on a RectTransform.
            TutorialManager.Instance.RegisterTutorialElement(_key, (RectTransform)transform);
        }

        private void OnDisable()
        {
            if (!TutorialManager.Exists)
            {
                return;
            }
            TutorialManager.Instance.UnregisterTutorialElement(_key, (RectTransform)transform);
        }

        #endregion

        // -------------------------------------------------------------------------
        #region IPointerClickHandler implementation

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!TutorialManager.Exists)
            {
                return;
            }

            TutorialManager.Instance.Trigger(TutorialTrigger.Click);
        }

        #endregion
    }
}
