/*
 * Confirmation overlay shown before the local character passes. Initialize reads the session's
 * current local player and character. It then decides three things: whether any fate is left to
 * burn, whether a stunt is still unused, and whether cards remain in hand. It shows or hides the
 * matching text, warning entries and confirm button. Each button handler calls Cleanup first, then
 * opens the character detail dialog, opens the showdown overlay, or broadcasts a Passed message.
 * Initialize must run before those handlers, because it sets the two character ids they read.
 */
namespace MIMELIO.UI
{
	using MIMELIO.Data;
	using MIMELIO.Net.Payload;

	using TMPro;

	using UnityEngine;
	using UnityEngine.UI;

	public class PassConfirmDialog : Overlay
	{
		[SerializeField]
		private TextMeshProUGUI _noPassText;
		[SerializeField]
		private TextMeshProUGUI _areYouSureText;
		[SerializeField]
		private RectTransform _stuntNotUsedEntry;
		[SerializeField]
		private RectTransform _cardsRemainingEntry;
		[SerializeField]
		private Button _confirmButton;

		/// <summary>
		/// Holds Undefined until Initialize copies the active character's id; OnConfirm sends
		/// whatever this holds.
		/// </summary>
		private CharacterId _passedCharacterId = CharacterId.Undefined;
		/// <summary>
		/// In two-player games this is the first character, in array order, whose stunt is unused;
		/// otherwise it is always the active character, even when its stunt is already used.
		/// </summary>
		private CharacterId _unusedStuntCharacterId = CharacterId.Undefined;

		public void OnViewUnusedStunt()
		{
			Cleanup();

			OverlayManager.Instance.ShowCharacterDetailDialog(_unusedStuntCharacterId);
		}

		public void OnShowdown()
		{
			Cleanup();

			OverlayManager.Instance.ShowShowdownOverlay();
		}

		public void OnCancel()
		{
			Cleanup();
		}

		public void OnConfirm()
		{
			Cleanup();

			// Cleanup runs before the broadcast, so the dialog is already closing when the Passed
			// message goes out.
			Session.Instance.Bridge.BroadcastMessage(new Passed(_passedCharacterId));
		}

		public void Initialize()
		{
			Session session = Session.Instance;
			GameState gameState = session.GameState;
			int playerIdx = session.CurrentLocalPlayerIdx;
			int characterIdx = session.CurrentLocalCharacterIdx;
			Player player = gameState.Players[playerIdx];
			Character character = player.Characters[characterIdx];

			// Passing is offered only while fate remains; with AvailableFate at 0 the dialog shows
			// the no-pass text and no confirm button.
			bool hasFateToBurn = gameState.AvailableFate > 0;
			bool unusedStunt = false;
			bool cardsRemaining;
			_passedCharacterId = character.Id;
			if (gameState.NumberOfPlayers == 2)
			{
				// NOTE: In two-player games, check the stunts of all of the player's characters
				for (int i = 0; i < player.Characters.Length; ++i)
				{
					if (!player.Characters[i].StuntUsed)
					{
						unusedStunt = true;
						_unusedStuntCharacterId = player.Characters[i].Id;

						break;
					}
				}

				// Only the first character's hand is counted here, whichever character is active.
				cardsRemaining = player.Characters[0].Hand.Count > 0;
			}
			else
			{
				// NOTE: Otherwise only check the stunt of the active character
				unusedStunt = !character.StuntUsed;
				_unusedStuntCharacterId = character.Id;

				cardsRemaining = character.Hand.Count > 0;
			}

			// Example: with AvailableFate 0, only the no-pass text shows; with AvailableFate 3,
			// the are-you-sure text and the confirm button show instead.
			_noPassText.gameObject.SetActive(!hasFateToBurn);
			_areYouSureText.gameObject.SetActive(hasFateToBurn);
			_confirmButton.gameObject.SetActive(hasFateToBurn);

			_stuntNotUsedEntry.gameObject.SetActive(unusedStunt);
			_cardsRemainingEntry.gameObject.SetActive(cardsRemaining);
		}
	}
}
