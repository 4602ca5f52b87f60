/*
 * Shows an influence group's localized name; setting Group replaces the label text at the same
 * moment.
 */
using UnityEngine;
using TMPro;
using MIMELIO.Core;

namespace MIMELIO.View
{
    public class InfluenceMarker : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _groupName;

        private string _group;
        public string Group
        {
            get { return _group; }
            set
            {
                _group = value;
                // A group of "A" is looked up as "Cards-Influence-Group-A" in the UI domain.
                _groupName.text = LocalizationManager.GetString(StringDomain.UI, "Cards-Influence-Group-" + _group);
            }
        }
    }
}
