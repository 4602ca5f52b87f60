/*
 * Sets what is shown under a target card during the current showdown. SetCardStatus looks up the
 * showdown by ShowdownIdx and the target card by CardId, then clears the roll button panel. Five
 * non-rollable statuses hide the panel and show a localized message. Rollable hides the message
 * and fills the panel with either the showdown's foe options or its case options, depending on the
 * card's type.
 */
using MIMELIO.Core;
using MIMELIO.Data;

using TMPro;

using UnityEngine;

namespace MIMELIO.UI
{
	public class ShowdownCardAttachment : MonoBehaviour
	{
		[SerializeField]
		private ShowdownRollButtons _buttonPanel;
		[SerializeField]
		private TextMeshProUGUI _message;

		private TargetCard _targetCard;

		public void SetCardStatus(TargetState targetState, bool interactable)
		{
			GameState gameState = Session.Instance.GameState;
			BookDeck bookDeck = gameState.BookDeck;
			Showdown showdown = bookDeck.Showdowns[gameState.ShowdownIdx];

			_targetCard = bookDeck.Cards[targetState.CardId];
			// Cleared on every call, so buttons from a previous status never linger.
			_buttonPanel.Clear();

			// A status outside these six cases leaves both the panel and the message as they were.
			switch (showdown.DetermineRollableStatus(targetState))
			{
				case RollableStatus.NoHits:
					_buttonPanel.gameObject.SetActive(false);
					_message.gameObject.SetActive(true);
					_message.text = LocalizationManager.GetString(StringDomain.UI, "Showdown-No-Hits");
					break;
				case RollableStatus.Blocked:
					_buttonPanel.gameObject.SetActive(false);
					_message.gameObject.SetActive(true);
					_message.text = LocalizationManager.GetString(StringDomain.UI, "Showdown-Blocked");
					break;
				case RollableStatus.Impossible:
					_buttonPanel.gameObject.SetActive(false);
					_message.gameObject.SetActive(true);
					_message.text = LocalizationManager.GetString(StringDomain.UI, "Showdown-Impossible");
					break;
				case RollableStatus.NoRolls:
					_buttonPanel.gameObject.SetActive(false);
					_message.gameObject.SetActive(true);
					_message.text = LocalizationManager.GetString(StringDomain.UI, "Showdown-No-Roll-Options");
					break;
				case RollableStatus.Failed:
					_buttonPanel.gameObject.SetActive(false);
					_message.gameObject.SetActive(true);
					_message.text = LocalizationManager.GetString(StringDomain.UI, "Showdown-Fail-Target");
					break;
				case RollableStatus.Rollable:
					_buttonPanel.gameObject.SetActive(true);
					_message.gameObject.SetActive(false);
					// Foe cards use FoeOptions and every other type uses CaseOptions; interactable
					// is passed through unchanged.
					_buttonPanel.Initialize(targetState.CardId, (_targetCard.Type == TargetType.Foe) ?
						showdown.FoeOptions : showdown.CaseOptions, interactable);
					break;
			}
		}
	}
}
