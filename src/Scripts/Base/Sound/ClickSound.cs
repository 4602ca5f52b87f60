/*
 * Plays the configured UI sound, Click by default, through SoundLibrary on each pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MIMELIO.Sound
{
    public class ClickSound : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private UiSound _sound = UiSound.Click;

        public void OnPointerClick(PointerEventData eventData)
        {
            SoundLibrary.Instance.PlayUiSound(_sound);
        }
    }
}
