/*
 * Holds scene references to a profile-name label, a sign-in button and an achievements button,
 * plus a flag, but defines no behavior.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI.OptionsSection
{
	public class OptionsGameCenter : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _gameCenterProfileName;

		[SerializeField]
		private Button _signInButton;

		[SerializeField]
		private Button _achievementsButton;

		private bool _started;
	}
}
