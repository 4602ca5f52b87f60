/*
 * Holds a serialized reference to a profile-name text element and nothing more.
 */
namespace MIMELIO.UI.OptionsSection
{
    using UnityEngine;
    using TMPro;

    public class OptionsSteamworks : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _profileName;
    }
}
