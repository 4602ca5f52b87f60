/*
 * Keeps the Google Play sign-in/out label and the achievements button in step with the Play Games
 * sign-in state. OnEnable reads the state, OnSignInOut signs out or starts authentication, and
 * OnGooglePlayAuthenticated applies the result once it arrives. Social.Active must be a
 * PlayGamesPlatform, because otherwise the as-cast yields null and the calls throw.
 */
using MIMELIO.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.UI.OptionsSection
{
	public class OptionsGooglePlay : MonoBehaviour
	{
		[SerializeField]
		LocalizedText _googleSignInOutButtonLabel;

		[SerializeField]
		Button _googleAchievementsButton;

        void OnEnable() {
            bool authenticated = (Social.Active as PlayGamesPlatform).IsAuthenticated();
            if (authenticated) {
                _googleSignInOutButtonLabel.Key = "Opt-Button-GooglePlay-SignOut";
                _googleAchievementsButton.gameObject.SetActive (true);
                _googleAchievementsButton.interactable = true;
            } else {
                _googleSignInOutButtonLabel.Key = "Opt-Button-GooglePlay-SignIn";
                _googleAchievementsButton.interactable = false;
                _googleAchievementsButton.gameObject.SetActive (false);

            }
        }

        public void OnSignInOut() {
			var googleService = (Social.Active as PlayGamesPlatform);

			if (googleService.IsAuthenticated ()) {
				googleService.SignOut ();
				_googleSignInOutButtonLabel.Key = "Opt-Button-GooglePlay-SignIn";
				_googleAchievementsButton.gameObject.SetActive (false);
				_googleAchievementsButton.interactable = false;
			} else {
				// The achievements button stays hidden until the callback reports a successful
				// sign-in.
				googleService.Authenticate (OnGooglePlayAuthenticated);
				_googleAchievementsButton.interactable = false;
				_googleAchievementsButton.gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// result is true on a successful sign-in; the button and the label follow it either way.
		/// </summary>
		void OnGooglePlayAuthenticated(bool result) {
			
			_googleAchievementsButton.interactable = result;
			_googleAchievementsButton.gameObject.SetActive (result);

			if (result) {
				_googleSignInOutButtonLabel.Key = "Opt-Button-GooglePlay-SignOut";
			} else {
				_googleSignInOutButtonLabel.Key = "Opt-Button-GooglePlay-SignIn";
			}
		}
	}
}
