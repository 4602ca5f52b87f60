/*
 * Overlay showing a character's talent card face down with instructions. OnDismiss returns the
 * card to CardViewFactory and closes the overlay.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.View;
using TMPro;
using UnityEngine;

namespace MIMELIO.UI
{
	public class FireTalentOverlay : Overlay
	{
		[SerializeField] RectTransform _cardHolder = default;
		[SerializeField] TextMeshProUGUI _instructions = default;

		TalentCardView _card;

		public void Initialize(CharacterId characterId, bool canBeUsed)
		{
			_card = CardViewFactory.AllocateDetailTalentCard(characterId);
			_card.ShowBack();
			_card.transform.SetParent(_cardHolder);
			_card.FitToParent();

			// Only these two characters get instruction text. For any other character, the label
			// is left as it was before.
			if (characterId == CharacterId.MichaelCarpenter)
			{
				_instructions.text = LocalizationManager.GetString(StringDomain.UI, "Dialog-Talent-Michael");
			}
			else if (characterId == CharacterId.MollyCarpenter)
			{
				_instructions.text = LocalizationManager.GetString(StringDomain.UI, "Dialog-Talent-Molly");
			}
		}

		public void OnDismiss()
		{
			CardViewFactory.FreeDetailTalentCard(_card);
			Cleanup();
		}
	}
}
