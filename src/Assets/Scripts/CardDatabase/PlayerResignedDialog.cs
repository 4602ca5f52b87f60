/*
 * Holds the title and body text that PlayScreenManager fills before showing it.
 */
namespace MIMELIO.UI
{
	using TMPro;

	using UnityEngine;

	public class PlayerResignedDialog : MonoBehaviour
	{
		public TextMeshProUGUI Title;
		public TextMeshProUGUI BodyText;
	}
}
