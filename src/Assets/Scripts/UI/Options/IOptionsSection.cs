/*
 * Contract that each options-overlay section implements; HandleBackButton returns true when the
 * section has consumed the back press.
 */
using UnityEngine;

namespace MIMELIO.UI
{
    public abstract class IOptionsSection : MonoBehaviour
    {
        public abstract void Setup(bool isGameInProgress);
        public abstract void Show();
        public abstract void Hide();
        public abstract bool HandleBackButton();
    }
}
