/*
 * Editor-creatable Unity asset holding talent and stunt front and back sprites, plus an array of
 * card art sprites for character decks.
 */
using UnityEngine;

namespace MIMELIO.AssetList
{
	[CreateAssetMenu(fileName = "AssetList", menuName = "MIMELIO/Character Deck Assets", order = 1)]
	public class CharacterDeckAssets : ScriptableObject
	{
		public Sprite TalentFront;

		public Sprite TalentBack;

		public Sprite StuntFront;

		public Sprite StuntBack;

		public Sprite[] CardArt;
	}
}
