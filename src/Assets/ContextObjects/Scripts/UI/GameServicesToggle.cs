/*
 * On wake, sets a game services toggle to the Google Play Games sprite and the localized Google
 * Play label key, making the icon visible first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

namespace MIMELIO.UI {
    public class GameServicesToggle : MonoBehaviour {
        [SerializeField]
        public LocalizedText Label;
        [SerializeField]
        public Image Icon;
        [SerializeField]
        private Sprite _googlePlayGamesIcon;
        [SerializeField]
        private Sprite _amazonGameCircleIcon;
        [SerializeField]
        private Sprite _appleGameCenterIcon;

        void Awake() {
            Icon.gameObject.SetActive(true);
            Icon.sprite = _googlePlayGamesIcon;
            Label.Key = "Opt-Toggle-GooglePlay";
        }
    }
}
