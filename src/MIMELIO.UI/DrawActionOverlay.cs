/*
 * Overlay showing a drawn action card with a title and message. Initialize borrows a card view
 * from CardViewFactory and places it in the first slot with hover and zoom enabled, and OnDestroy
 * returns it. In splash mode the OK button is hidden and no back-button handler is registered.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Sound;
using MIMELIO.View;

namespace MIMELIO.UI
{
		public class DrawActionOverlay : Overlay
	{
		[SerializeField] TextMeshProUGUI _title = default;
		[SerializeField] TextMeshProUGUI _message = default;
		[SerializeField] OverlayCardSlots _actionCardArea = default;
		[SerializeField] Button _okButton = default;

		ActionCardView _actionCardView;
		Action _okButtonCallback;

		bool _splash;

		public void Initialize(CharacterId deckId, int cardId, string title, string text, bool splash, Action callback)
		{
			_okButtonCallback = callback;

			_title.text = title;
			_message.text = text;

			_actionCardView = CardViewFactory.AllocateTableActionCard(deckId, cardId);
			_actionCardArea.AssignCard(_actionCardView, 0);
			_actionCardArea.CanHover = true;
			_actionCardArea.CanZoom = true;
			_actionCardArea.RegisterAllCardEvents();

			_splash = splash;
			_okButton.gameObject.SetActive(!splash);

			if (!_splash)
			{
				AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
			}
		}

		void OnDisable()
		{
			// Uses the same _splash flag as Initialize, so only a handler that was added gets
			// removed.
			if (!_splash)
			{
				AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
			}
		}

		void BackButtonHandler()
		{
			OnOK();
		}

		public void OnOK()
		{
			Cleanup();
			_okButtonCallback?.Invoke();
		}

		public void OnDestroy()
		{
			if (_actionCardView != null) CardViewFactory.FreeTableActionCard(_actionCardView);
		}
	}
}
