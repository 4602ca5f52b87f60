/*
 * Holds the title and body text that PlayScreenManager fills before showing it.
 */
namespace MIMELIO.UI
{
	using TMPro;

	using UnityEngine;

	public class PlayerDisconnectedDialog : MonoBehaviour
	{
		public TextMeshProUGUI Title;
		public TextMeshProUGUI BodyText;
	}
}
