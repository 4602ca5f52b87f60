/*
 * Holds inspector references to a group of labelled toggles and their content container.
 */
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.UI
{
	public class CharacterVariantSection : MonoBehaviour
	{
		public ToggleWithLabel[] Toggles;
		public RectTransform Content;
	}
}
