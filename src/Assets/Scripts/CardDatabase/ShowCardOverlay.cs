/*
 * Briefly shows one detail card (a talent, stunt or book card), face up or face down, then calls
 * back. Each Initialize method allocates the card view and shares InitializeInternal, which
 * parents the card and starts a timer. The timer lasts Duration scaled by the app's animation
 * scale, and when it ends, Done frees the card, closes the overlay and invokes the callback. Any
 * input cancels the timer with its completion run, so Done fires immediately. Talent and stunt
 * cards also set an override sound.
 */
namespace MIMELIO.UI
{
	using System;

	using MIMELIO.Core;
	using MIMELIO.Data;
	using MIMELIO.Sound;
	using MIMELIO.View;

	using UnityEngine;

	public class ShowCardOverlay : Overlay
	{
		private const float Duration = 2.5f;

		[SerializeField]
		private RectTransform _cardHolder;

		private Action _callback;

		private CardView _card;
		private LTDescr _delayedCall;

		public void InitializeForTalentCard(CharacterId characterId, bool showFront, Action callback)
		{
			_card = CardViewFactory.AllocateDetailTalentCard(characterId);
			InitializeInternal(showFront, callback);
			_overrideSound = FxSound.UseTalent;
		}

		public void InitializeForStuntCard(CharacterId characterId, bool showFront, Action callback)
		{
			_card = CardViewFactory.AllocateDetailStuntCard(characterId);
			InitializeInternal(showFront, callback);
			_overrideSound = FxSound.UseStunt;
		}

		public void InitializeForBookCard(int cardId, bool showFront, Action callback)
		{
			_card = CardViewFactory.AllocateDetailTargetCard(cardId);
			InitializeInternal(showFront, callback);
		}

		private void InitializeInternal(bool showFront, Action callback)
		{
			_card.transform.SetParent(_cardHolder);
			_card.FitToParent();

			_callback = callback;

			if (showFront)
			{
				_card.ShowFront();
			}
			else
			{
				_card.ShowBack();
			}

			// Example: with AnimationScale 1 the card stays 2.5 seconds; with 0.5 it stays 1.25
			// seconds.
			_delayedCall = LeanTween.delayedCall(Duration * AppManager.Instance.AnimationScale, Done);

			AnyInputCatcher.Instance.RegisterListener(Interrupt);
		}

		private void Done()
		{
			CardViewFactory.FreeDetailCard(_card);

			Cleanup();

			_callback();
		}

		private void Interrupt()
		{
			AnyInputCatcher.Instance.UnregisterListener(Interrupt);
			// Passing true runs Done at once instead of dropping it.
			LeanTween.cancel(_delayedCall.uniqueId, true);
		}

		private enum CardType
		{
			Talent,
			Book,
			Stunt,
			Action
		}
	}
}
