/*
 * Plays the configured UI sound, Hover by default, through SoundLibrary when the pointer enters.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MIMELIO.Sound
{
    public class HoverSound : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] private UiSound _sound = UiSound.Hover;

        public void OnPointerEnter(PointerEventData eventData)
        {
            SoundLibrary.Instance.PlayUiSound(_sound);
        }
    }
}
