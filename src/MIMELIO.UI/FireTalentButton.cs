/*
 * Button whose Highlight property shows or hides a glow image and reports whether it is visible.
 */
using MIMELIO.Data;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	public class FireTalentButton : MonoBehaviour
	{
		[SerializeField] Image _glow = default;
		[SerializeField] CharacterId _characterid = default;
		public bool Highlight
		{
			get { return _glow.gameObject.activeSelf; }
			set { _glow.gameObject.SetActive(value); }
		}
	}
}
