/*
 * Bundles a Unity Toggle with its LocalizedText label so other code can reach both through one
 * component.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MIMELIO.UI;

namespace MIMELIO.UI
{
    // =============================================================================================
    public class ToggleWithLabel : MonoBehaviour
    {
        public Toggle   Toggle;
        public LocalizedText Label;
    }
} // MIMELIO
