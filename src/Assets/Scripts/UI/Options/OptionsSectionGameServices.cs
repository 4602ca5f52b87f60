/*
 * Options section that shows only the Google Play layout out of its four platform layouts, and
 * opens the active social platform's achievements screen. Its section lifecycle methods do
 * nothing.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.UI
{
	public class OptionsSectionGameServices : IOptionsSection
	{
        [Header("Google Play")]
        [SerializeField]
        [Space(5)]
        private RectTransform _googlePlayLayout;

		[Header("Amazon Game Circle")]
		[SerializeField]
		private RectTransform _amazonGameCircleLayout;

		[Header("Apple Game Center")]
		[SerializeField]
		private RectTransform _appleGameCenterLayout;

		[Header("Steam")]
		[SerializeField]
		private RectTransform _steamworksLayout;

		/// <summary>
		/// Awake runs once, so this layout choice is fixed for the object's lifetime.
		/// </summary>
		private void Awake() {
            _appleGameCenterLayout.gameObject.SetActive(false);
			_googlePlayLayout.gameObject.SetActive(true);
			_amazonGameCircleLayout.gameObject.SetActive(false);
            _steamworksLayout.gameObject.SetActive(false);
		}

		public override void Setup(bool isGameInProgress) {
		}

		public override void Show() {
		}

		public override void Hide() {
		}

        public override bool HandleBackButton() {
            return false;
        }

		/// <summary>
		/// Calls through Social.Active; OptionsOverlay hides this section's toggle when
		/// Social.Active is null.
		/// </summary>
		public void OnViewAchievements() 
		{
			Social.Active.ShowAchievementsUI ();
		}
	}
}
