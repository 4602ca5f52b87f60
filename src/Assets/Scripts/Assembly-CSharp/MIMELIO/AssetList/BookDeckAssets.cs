/*
 * Editor-creatable Unity asset holding back and showdown sprites plus an array of card art
 * sprites.
 */
using UnityEngine;

namespace MIMELIO.AssetList
{
	[CreateAssetMenu(fileName = "AssetList", menuName = "MIMELIO/Book Deck Assets", order = 2)]
	public class BookDeckAssets : ScriptableObject
	{
		public Sprite Back;

		public Sprite Showdown;

		public Sprite[] CardArt;
	}
}
