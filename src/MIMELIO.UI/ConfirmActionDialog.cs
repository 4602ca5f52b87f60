/*
 * Confirmation overlay for an action. Initialize stores an OK callback and a toggle callback,
 * shows the character's name and portrait, resets the confirm toggle and registers a back-button
 * handler that OnDisable removes. OK runs the callback and then closes, while cancel and the back
 * button only close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

using MIMELIO.Core;
using MIMELIO.Data;

namespace MIMELIO.UI
{
	public class ConfirmActionDialog : Overlay
	{
		[SerializeField] TextMeshProUGUI _titleText = default;
		[SerializeField] Image _portrait = default;
		[SerializeField] TextMeshProUGUI _body = default;
		[SerializeField] Toggle _confirmToggle = default;

		Action _okCallback;
		Action<bool> _toggleConfirm;

		public void Initialize(CharacterId characterId, string body, Action okCallback, Action<bool> toggleConfirm)
		{
			_okCallback = okCallback;
			_toggleConfirm = toggleConfirm;

			// With Undefined, the title and portrait keep whatever they last showed.
			if (characterId != CharacterId.Undefined)
			{
				CharacterDeck characterDeck = StaticData.CharacterDecks[(int)characterId];
				string key = characterDeck.StringKey;
				_titleText.text = LocalizationManager.GetString(StringDomain.CharDeck, key + "-Name");
				_portrait.sprite = AppManager.Instance.GetSquarePortrait(characterId, Session.Instance.GameState.GetCharacterVariants(characterId));
			}

			_confirmToggle.isOn = false;

			_body.text = body;

			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
		}

		void OnDisable()
		{
			AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
		}

		void BackButtonHandler()
		{
			OnCancelButton();
		}

		public void OnOkButton()
		{
			_okCallback?.Invoke();
			Cleanup();
		}

		public void OnCancelButton()
		{
			Cleanup();
		}

		public void OnToggleConfirm(bool value)
		{
			// Passes the inverse, so a checked toggle reports false to the caller.
			_toggleConfirm?.Invoke(!value);
		}
	}
}
