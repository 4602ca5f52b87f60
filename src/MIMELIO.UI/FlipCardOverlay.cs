/*
 * Overlay that plays a talent or stunt card flip with a matching sound, then frees the card,
 * closes and invokes the callback.
 */
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.View;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	public class FlipCardOverlay : Overlay
	{
		[SerializeField] RectTransform _cardHolder = default;

		Action _callback;

		CharFeatureCardView _card;

		bool _talent;

		public void Initialize(CharacterId characterId, bool talent, bool flipToBack, Action callback)
		{
			_talent = talent;

			if (talent)
			{
				_overrideSound = FxSound.UseTalent;
				_card = CardViewFactory.AllocateDetailTalentCard(characterId);
			}
			else
			{
				_overrideSound = FxSound.UseStunt;
				_card = CardViewFactory.AllocateDetailStuntCard(characterId);
			}
			_card.transform.SetParent(_cardHolder);
			_card.FitToParent();

			_callback = callback;

			// The card first shows the opposite face, so the flip ends on the requested one.
			if (flipToBack)
			{
				_card.ShowFront();
				_card.FlipToBack(FlipEnd, true);
			}
			else
			{
				_card.ShowBack();
				_card.FlipToFront(FlipEnd, true);
			}
		}

		void FlipEnd()
		{
			if (_talent)
			{
				// _talent selects the same factory pool that allocated the card, so the cast
				// matches.
				CardViewFactory.FreeDetailTalentCard((TalentCardView)_card);
			}
			else
			{
				CardViewFactory.FreeDetailStuntCard((StuntCardView)_card);
			}
			Cleanup();

			// Invoked without a null check, so Initialize needs a non-null callback.
			_callback();
		}
	}
}
