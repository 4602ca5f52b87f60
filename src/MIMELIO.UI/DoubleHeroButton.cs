/*
 * Hero button variant showing two characters, each with its own portrait and active overlay,
 * layered on the base button's single-character behaviour. SetCharacterIds and AssignCharacter
 * fill both ids and the owning player and character indices, then refresh the portraits.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.View;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	public class DoubleHeroButton : HeroButton
	{
		[SerializeField] Image _portrait2 = default;
		[SerializeField] Image _activeOverlay2 = default;

		CharacterId _characterId2 = CharacterId.Undefined;

		public void SetCharacterIds(CharacterId first, CharacterId second)
		{
			bool updateAppearance = false;
			if (first != _characterId)
			{
				_characterId = first;
				updateAppearance = true;
			}

			if (second != _characterId2)
			{
				_characterId2 = second;
				updateAppearance = true;
			}

			// Indices are looked up from the first character on every call, even when neither id
			// changed. Portraits refresh only on a change.
			Session.Instance.GameState.FindOwnerOfDeck(_characterId, out _playerIdx, out _characterIdx);

			if (updateAppearance) UpdatePortraitAppearance();
		}

		protected override void ActivateOverlay()
		{
			base.ActivateOverlay();
			_activeOverlay2.gameObject.SetActive(true);
		}

		protected override void DeactivateOverlay()
		{
			base.DeactivateOverlay();
			_activeOverlay2.gameObject.SetActive(false);
		}

		protected override void UpdatePortraitAppearance()
		{
			base.UpdatePortraitAppearance();

			_portrait2.sprite = AppManager.Instance.GetCirclePortrait(_characterId2, Session.Instance.GameState.GetCharacterVariants(_characterId2));
		}

		public override void AssignCharacter(int playerIdx, int characterIdx)
		{
			GameState gameState = Session.Instance.GameState;

			_playerIdx = playerIdx;
			_characterIdx = characterIdx;

			Player player = gameState.Players[playerIdx];

			// Requires the player to have at least two characters. The first becomes the main
			// portrait and the second the extra one.
			Character character0 = player.Characters[0];
			Character character1 = player.Characters[1];

			_characterId = character0.Id;
			_characterId2 = character1.Id;

			UpdatePortraitAppearance();
		}
	}
}
