/*
 * Lets a player choose between their first two characters by showing both talent cards side by
 * side. Initialize builds a detail talent card view for Characters[0] and Characters[1], so the
 * player needs at least two characters. It parents each view into its holder and listens for a
 * pick on each. Whichever card is picked first removes both listeners, closes the overlay and
 * passes that card's character id to the stored callback. OnDestroy returns both card views to the
 * factory.
 */
namespace MIMELIO.UI
{
	using System;

	using MIMELIO.Core;
	using MIMELIO.Data;
	using MIMELIO.View;

	using UnityEngine;

	public class PickTalentOverlay : Overlay
	{
		[SerializeField]
		private RectTransform _leftCardHolder;
		[SerializeField]
		private RectTransform _rightCardHolder;

		private Action<CharacterId> _callback;

		private TalentCardView _leftCard;
		private TalentCardView _rightCard;

		private CharacterId _leftCardId;
		private CharacterId _rightCardId;

		public void Initialize(int playerIndex, Action<CharacterId> callback)
		{
			Player player = Session.Instance.GameState.Players[playerIndex];

			_leftCardId = player.Characters[0].Id;
			_rightCardId = player.Characters[1].Id;

			_leftCard = CardViewFactory.AllocateDetailTalentCard(_leftCardId);
			_rightCard = CardViewFactory.AllocateDetailTalentCard(_rightCardId);

			// worldPositionStays false makes each card take the holder's local space before
			// FitToParent sizes it.
			_leftCard.transform.SetParent(_leftCardHolder, false);
			_rightCard.transform.SetParent(_rightCardHolder, false);

			_leftCard.FitToParent();
			_rightCard.FitToParent();

			_callback = callback;

			_leftCard.GetComponent<CardInteractions>().OnPick.AddListener(OnLeftCardPick);
			_rightCard.GetComponent<CardInteractions>().OnPick.AddListener(OnRightCardPick);
		}

		private void OnLeftCardPick(CardView card)
		{
			// Both listeners are removed, so a later pick on the other card cannot invoke the
			// callback a second time.
			_leftCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnLeftCardPick);
			_rightCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnRightCardPick);

			Cleanup();

			// Cleanup runs before the callback, so the callback sees the overlay already closing.
			_callback.Invoke(_leftCardId);
		}

		private void OnRightCardPick(CardView card)
		{
			_leftCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnLeftCardPick);
			_rightCard.GetComponent<CardInteractions>().OnPick.RemoveListener(OnRightCardPick);

			Cleanup();

			_callback.Invoke(_rightCardId);
		}


		private void OnDestroy()
		{
			CardViewFactory.FreeDetailTalentCard(_leftCard);
			CardViewFactory.FreeDetailTalentCard(_rightCard);
		}
	}
}
