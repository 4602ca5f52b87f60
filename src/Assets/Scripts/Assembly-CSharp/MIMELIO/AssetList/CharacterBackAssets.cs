/*
 * Editor-creatable Unity asset holding the CardBacks sprite array for characters.
 */
using UnityEngine;

namespace MIMELIO.AssetList
{
	[CreateAssetMenu(fileName = "AssetList", menuName = "MIMELIO/Character Back Assets", order = 5)]
	public class CharacterBackAssets : ScriptableObject
	{
		public Sprite[] CardBacks;
	}
}
