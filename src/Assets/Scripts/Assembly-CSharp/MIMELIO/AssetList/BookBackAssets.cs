/*
 * Unity asset holding a CardBacks sprite array, creatable from the editor's asset menu.
 */
using UnityEngine;

namespace MIMELIO.AssetList
{
	[CreateAssetMenu(fileName = "AssetList", menuName = "MIMELIO/Book Back Assets", order = 4)]
	public class BookBackAssets : ScriptableObject
	{
		public Sprite[] CardBacks;
	}
}
