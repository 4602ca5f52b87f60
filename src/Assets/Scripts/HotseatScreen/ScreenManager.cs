/*
 * Lets each player in a local game pick a character for one slot, or two slots when
 * NumberOfPlayers is 2, plus that character's variants, and writes every choice into the session's
 * GameState. OnSlotChange records which player and slot are being edited, and every later
 * selection or variant handler indexes GameState through that pair. OnCharacterSelectionChange
 * clears the slot's variants, mirrors the choice into the row button, rebuilds the variant toggles
 * and re-checks whether Forward may be pressed. The _suppressChangeEvents counter keeps
 * OnVariantToggled from acting while toggles are changed by code. Forward opens the Harry dialog
 * unless HarryOrRandomSelected, and otherwise initialises the hotseat host and fades to Play.
 */
using System.Collections.Generic;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.HotseatScreen
{
	public class ScreenManager : MonoBehaviour
	{
		/// <summary>
		/// One row per player; OnEnable activates only rows whose index is below NumberOfPlayers.
		/// </summary>
		[SerializeField] private GameObject[] _playerRows;
		/// <summary>
		/// Indexed by player; holds the button for slot 0.
		/// </summary>
		[SerializeField] private EditCharacterButton[] _playerCharacterToggles;
		/// <summary>
		/// Indexed by player; holds the button for slot 1. OnEnable touches entries 0 and 1
		/// unconditionally, so it needs at least two.
		/// </summary>
		[SerializeField] private EditCharacterButton[] _secondCharacterToggles;
		[SerializeField] private CharacterPickList _characterPickList;
		[SerializeField] private ToggleWithLabel _variantToggleTemplate;
		[SerializeField] private RectTransform _variantSection;
		[SerializeField] private CharacterVariantSection _variantToggles;
		[SerializeField] private GameObject _dialogLayer;
		[SerializeField] private Image _dialogCover;
		[SerializeField] private Transform _harryDialog;
		[SerializeField] private Button _forwardButton;
		[SerializeField] private float _dialogPopTime = 0.2f;

		/// <summary>
		/// A counter rather than a flag, so each increment is undone by its own decrement;
		/// OnVariantToggled does nothing while it is above zero.
		/// </summary>
		private int _suppressChangeEvents;

		/// <summary>
		/// Set only by OnSlotChange; with _currentSlot it picks which Character in GameState the
		/// handlers read and write.
		/// </summary>
		private int _currentPlayer;
		private int _currentSlot;

		private GameState _gameState;
		/// <summary>
		/// Indexed by (int)CharacterId. Entry 0, and any deck that is null or disabled, stays false
		/// and so never blocks Forward.
		/// </summary>
		private bool[] _characterDeckLocked;

		public void OnBack()
		{
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.SetupGame);
		}

		private void OnDisable() 
		{
			AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
		}
		
		/// <summary>
		/// While the dialog layer is active, Back closes the dialog instead of leaving the screen.
		/// </summary>
		private void BackButtonHandler()
		{
			if (_dialogLayer.gameObject.activeSelf)
			{
				HideHarryDialog();
			}
			else
			{
				OnBack();
			}
		}

		public void OnForward()
		{
			if (!_gameState.HarryOrRandomSelected)
			{
				ShowHarryDialog();
			}
			else
			{
				Session s = Session.Instance;
				// The host is set up before the fade so the Play screen finds it ready.
				s.InitializeHotseatHost();
				ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.Play);
			}
		}

		public void OnSlotChange(int playerIndex, int slotIndex)
		{
			_currentPlayer = playerIndex;
			_currentSlot = slotIndex;

			// show the character select for the player index in the slotIndex
			_characterPickList.SetPlayerSlot(playerIndex, slotIndex, _gameState);
			// Uses the Id already stored in the slot so the toggles show its saved variants.
			SetupVariantChoices(_gameState.Players[_currentPlayer].Characters[_currentSlot].Id);
		}

		public void OnCharacterSelectionChange(CharacterId characterId)
		{
			_gameState.Players[_currentPlayer].Characters[_currentSlot].Id = characterId;
			// Variant indices belong to the previous character, so the list starts empty for the
			// new one.
			_gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants = new List<int>();
			if (_currentSlot == 0)
			{
				_playerCharacterToggles[_currentPlayer].CharacterId = characterId;
				_playerCharacterToggles[_currentPlayer].SetVariants(new List<int>());
			}
			else
			{
				_secondCharacterToggles[_currentPlayer].CharacterId = characterId;
				_secondCharacterToggles[_currentPlayer].SetVariants(new List<int>());
			}

			SetupVariantChoices(characterId);

			// With two players, choosing a real character in one slot while the player's other
			// slot is still Undefined turns on the other slot's toggle; e.g. picking for slot 0
			// with slot 1 empty switches slot 1's button on.
			if (_gameState.NumberOfPlayers == 2 && characterId != CharacterId.Undefined)
			{
				Toggle otherToggle;
				CharacterId otherCharacterId;
				if (_currentSlot == 0)
				{
					otherToggle = _secondCharacterToggles[_currentPlayer].Toggle;
					otherCharacterId = _secondCharacterToggles[_currentPlayer].CharacterId;
				}
				else
				{
					otherToggle = _playerCharacterToggles[_currentPlayer].Toggle;
					otherCharacterId = _playerCharacterToggles[_currentPlayer].CharacterId;
				}

				if (otherCharacterId == CharacterId.Undefined)
				{
					otherToggle.isOn = true;
				}
			}

			UpdateForwardButtonState();
		}

		private void UpdateForwardButtonState()
		{
			// Determine whether to enable or disable the forward button.
			bool enable = true;
			for (int i=0; i<_gameState.NumberOfPlayers; ++i)
			{
				// If the selected character is undefined (random) or if the character's
				// deck is not locked, then forward is enabled.
				CharacterId cid = _gameState.Players[i].Characters[0].Id;
				// Undefined never blocks; a locked deck in any checked slot clears enable for
				// good. E.g. two players where player 1's slot 1 deck is locked leaves Forward
				// disabled.
				enable &= (cid == CharacterId.Undefined || !_characterDeckLocked[(int)cid]);
				
				// Slot 1 is only checked in two-player games, matching where the second buttons
				// are shown.
				if (_gameState.NumberOfPlayers == 2)
				{
					cid = _gameState.Players[i].Characters[1].Id;
					enable &= (cid == CharacterId.Undefined || !_characterDeckLocked[(int)cid]);
				}
			}

			_forwardButton.interactable = enable;
		}

		public void HideHarryDialog()
		{
			_dialogCover.CrossFadeAlpha(0, _dialogPopTime, true);

			// The layer is deactivated only when the scale tween completes, so until then
			// BackButtonHandler still sees it as open.
			LeanTween.scale(_harryDialog.gameObject, Vector3.zero, _dialogPopTime)
				.setOnComplete(() =>
				{
					_dialogLayer.gameObject.SetActive(false);
				});				
		}

		private void OnEnable()
		{
			// Keeps OnVariantToggled inert during setup.
			_suppressChangeEvents++;
			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
			Session s = Session.Instance;
			_gameState = s.GameState;

			// Disable all the unused rows.
			for (int i=0; i<_playerRows.Length; ++i)
			{
				_playerRows[i].SetActive(i < _gameState.NumberOfPlayers);
			}

			// Set up the second row of character toggles.
			for (int i=0; i<2; ++i)
			{
				_secondCharacterToggles[i].gameObject.SetActive(_gameState.NumberOfPlayers == 2);
			}

			// Build the store entitlement for each character deck - through the expansions of the deck character.
			_characterDeckLocked = new bool[StaticData.CharacterDecks.Length];
			for (int i=1; i<StaticData.CharacterDecks.Length; ++i)
			{
				if (StaticData.CharacterDecks[i] == null || !StaticData.CharacterDecks[i].Enabled)
				{
					continue;
				}

				// Locked means the app is not authorized for the deck's Products.
				_characterDeckLocked[i] = !AppManager.Instance.IsAuthorized(StaticData.CharacterDecks[i].Products);
			}
			// Must run after the array is built, since it indexes it.
			UpdateForwardButtonState();

			_suppressChangeEvents--;
		}

		private void ShowHarryDialog()
		{
			_dialogLayer.gameObject.SetActive(true);
			// Alpha is forced to 0 at once and then faded up, so each opening starts transparent.
			_dialogCover.CrossFadeAlpha(0, 0, true);
			_dialogCover.CrossFadeAlpha(0.87843f, _dialogPopTime, true);

			// Starting from zero scale makes the pop begin from nothing even if a hide tween left
			// it part way.
			_harryDialog.localScale = Vector3.zero;
			LeanTween.scale(_harryDialog.gameObject, Vector3.one, _dialogPopTime);
		}

		private void SetupVariantChoices(CharacterId characterId)
		{
			_suppressChangeEvents++;
			AppManager appMgr = AppManager.Instance;
			// An Undefined character or a deck with null or empty Variants hides the whole
			// section.
			bool hasVariants = characterId != CharacterId.Undefined && StaticData.CharacterDecks[(int)characterId].Variants != null
				&& StaticData.CharacterDecks[(int)characterId].Variants.Length > 0;
			_variantSection.gameObject.SetActive(hasVariants);

			if (hasVariants)
			{
				CharacterDeck cd = StaticData.CharacterDecks[(int)characterId];
				// Length is the larger of the variant count and the existing pool, so toggles are
				// reused and the pool only grows. E.g. 2 pooled and 3 variants gives 3 slots, one
				// new; 2 pooled and 1 variant gives 2, the second hidden.
				ToggleWithLabel[] toggles = new ToggleWithLabel[System.Math.Max(cd.Variants.Length, _variantToggles.Toggles != null ? _variantToggles.Toggles.Length : 0)];
				if (_variantToggles.Toggles != null)
				{
					for (int i=0; i<_variantToggles.Toggles.Length; ++i)
					{
						string variantKey = cd.StringKey + "-Variant-" + i + "-Title";
						toggles[i] = _variantToggles.Toggles[i];
						// Clears listeners left from the previous character before rewiring.
						toggles[i].Toggle.onValueChanged.RemoveAllListeners();

						if (i < cd.Variants.Length)
						{
							// A variant can only be ticked when the app is authorized for its
							// Products.
							toggles[i].Toggle.interactable = appMgr.IsAuthorized(cd.Variants[i].Products);
							toggles[i].Label.Key = variantKey;
							toggles[i].Label.Localize();
	
							Debug.LogFormat("Set up value changed for character {0} toggle {1}", characterId, i);
							toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
	
							// Set after the listener is added; the counter stops this from feeding
							// back into SelectedVariants.
							toggles[i].Toggle.isOn = _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants.Contains(i);
						}
						toggles[i].gameObject.SetActive(i < cd.Variants.Length);
					}
				}

				// Creates toggles only for variant indices beyond the existing pool.
				for (int i=(_variantToggles.Toggles != null ? _variantToggles.Toggles.Length : 0); i<cd.Variants.Length; ++i)
				{
					string variantKey = cd.StringKey + "-Variant-" + i + "-Title";
					toggles[i] = Instantiate(_variantToggleTemplate, _variantToggles.Content.transform);
					toggles[i].gameObject.SetActive(true);
					toggles[i].Toggle.interactable = appMgr.IsAuthorized(cd.Variants[i].Products);
	
					Debug.LogFormat("Set up value changed for character {0} toggle {1}", characterId, i);
					toggles[i].Toggle.onValueChanged.AddListener(OnVariantToggled);
					toggles[i].Label.Key = variantKey;
					toggles[i].Toggle.isOn = _gameState.Players[_currentPlayer].Characters[_currentSlot].SelectedVariants.Contains(i);
				}
				_variantToggles.Toggles = toggles;
				// Hides pooled toggles past this character's variant count.
				for (int i=cd.Variants.Length; i<_variantToggles.Toggles.Length; ++i)
				{
					_variantToggles.Toggles[i].gameObject.SetActive(false);
				}
			}

			_suppressChangeEvents--;
		}

		public void OnVariantToggled(bool isOn)
		{
			// Ignores changes made while toggles are being built.
			if (_suppressChangeEvents > 0)
			{
				return;
			}

			CharacterVariantSection section = _variantToggles;
			Character character = _gameState.Players[_currentPlayer].Characters[_currentSlot];

			// The event only carries isOn, so the whole list is rebuilt from every toggle; toggle
			// index equals variant index, and hidden or off toggles remove theirs.
			for (int i=0; i<section.Toggles.Length; ++i)
			{
				if (section.Toggles[i].gameObject.activeSelf && section.Toggles[i].Toggle.isOn)
				{
					// verify it's not already added and then add it
					if (!character.SelectedVariants.Contains(i))
					{
						Debug.LogFormat("Add variant {0} to character {1}", i, character.Id);
						character.SelectedVariants.Add(i);
					}
				}
				else
				{
					if (character.SelectedVariants.Contains(i))
					{
						Debug.LogFormat("Remove variant {0} from character {1}", i, character.Id);
						character.SelectedVariants.Remove(i);
					}
				}
			}

			// Keeps the row button's variant display in step with GameState.
			if (_currentSlot == 0)
			{
				_playerCharacterToggles[_currentPlayer].SetVariants(character.SelectedVariants);
			}
			else
			{
				_secondCharacterToggles[_currentPlayer].SetVariants(character.SelectedVariants);
			}
		}
	}
}
