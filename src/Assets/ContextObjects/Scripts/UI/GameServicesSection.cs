/*
 * Sets up the platform game services section of the options screen. On wake it shows only the
 * Google Play layout and hides the Amazon, Apple and Steam ones. Its UI handler opens the
 * achievements screen of Unity's active social platform.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.UI {
    public class GameServicesSection : MonoBehaviour {
        [SerializeField, Header("Google Play")]
        private RectTransform _googlePlayLayout;
        [SerializeField, Header("Amazon Game Circle"), Space(10)]
        private RectTransform _amazonGameCircleLayout;
        [SerializeField, Space(10), Header("Apple Game Center")]
        private RectTransform _appleGameCenterLayout;
        [SerializeField, Header("Steam"), Space(10)]
        private RectTransform _steamworksLayout;
        //-- Monobehaviour Callbacks -----

        private void Awake() {
            // The layouts are toggled without any condition, so the Google Play section is the one
            // shown on every platform.
            _appleGameCenterLayout.gameObject.SetActive(false);
            _googlePlayLayout.gameObject.SetActive(true);
            _amazonGameCircleLayout.gameObject.SetActive(false);
            _steamworksLayout.gameObject.SetActive(false);
        }
        private void Start() {}

        //-- Deferential Response Signal from UI -----

        public void OnViewAchievements() {
            Social.Active.ShowAchievementsUI();
        }
    }
}
