using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	/// <summary>
	/// Roll modification overlay, used for effects like Emotion and Skill.
	/// </summary>
	public class ModifyRollOverlay : Overlay
	{
		/// <summary>
		/// Ready the overlay for presentation to the player for input. The player may decide to modify the roll or not.
		/// </summary>
		/// <param name="characterId">The character commanding the effect or skill.</param>
		/// <param name="originalRoll">The roll to modify.</param>
		/// <param name="maxChange">The maximum amount the player may change any one die by. 1 for Skill, 2 for Emotion.</param>
		/// <param name="title">The title to use for the overlay.</param>
		/// <param name="text">The text to use for the overlay.</param>
		/// <param name="callback">Called when the player performs a roll modification. If null, nothing happens.</param>
		public void Initialize(CharacterId characterId, List<int> originalRoll, int maxChange, string title, string text, Action<List<int>> callback)
		{
			_maxChange = maxChange;
			_callback  = callback;

			_title.text   = title;
			_message.text = text;

			_portrait.sprite = AppManager.Instance.GetSquarePortrait(characterId, Session.Instance.GameState.GetCharacterVariants(characterId));

			_originalRoll = originalRoll;

			// i carries over so the second loop hides only the unused icons. originalRoll must not
			// have more entries than there are die icons.
			int i = 0;

			// Set up the dice icons.
			for (; i < originalRoll.Count; i++)
			{
				_dieTargets[i].gameObject.SetActive(true);

				char c = DiceChar.LookupRoll(originalRoll[i]);

				_dieTargets[i].GetComponent<TMPro.TextMeshProUGUI>().text = c.ToString();
			}

			// Hide remaining unclaimed dice icons.
			for (; i < _dieTargets.Length; i++)
				_dieTargets[i].gameObject.SetActive(false);
		}

		/// <summary>
		/// Only one die can be changed. The first die toggled becomes locked, and the others are
		/// ignored until it cycles back to its original value.
		/// </summary>
		public void ToggleDiceRoll(int dieIndex)
		{
			if (_lockedDieIndex != -1 && dieIndex != _lockedDieIndex)
				return;

			if (_lockedDieIndex == -1)
			{
				_lockedDieIndex = dieIndex;
				_currentLockedDieValue = _originalRoll[dieIndex];
			}

			// With an original 0 and a maxChange above 1, the value cycles 0, 1, -1, then back to
			// 0. With a maxChange of 1, a 0 moves to -1.
			if (_originalRoll[dieIndex] == 0)
			{
				if (_maxChange > 1)
				{
					_currentLockedDieValue++;

					if (_currentLockedDieValue > 1)
						_currentLockedDieValue = -1;
				}
				else if (_currentLockedDieValue >= 0)
				{
					_currentLockedDieValue = -1;
				}
			}
			else
			{
				// A non-zero original flips sign, so 1 goes to -1 and back. With a maxChange of 1,
				// only a current value of 1 flips.
				if (_currentLockedDieValue == 1 || _maxChange == 2)
					_currentLockedDieValue = -_currentLockedDieValue;
			}


			// Returning to the original value unlocks the die so another can be picked. -2 marks
			// that no value is held.
			if (_currentLockedDieValue == _originalRoll[dieIndex])
			{
				_lockedDieIndex = -1;
				_currentLockedDieValue = -2;
				_dieTargets[dieIndex].GetComponent<TMPro.TextMeshProUGUI>().text = DiceChar.LookupRoll(_originalRoll[dieIndex]).ToString();
			}
			else
			{
				_dieTargets[dieIndex].GetComponent<TMPro.TextMeshProUGUI>().text = DiceChar.LookupRoll(_currentLockedDieValue).ToString();
			}
		}

		/// <summary>
		/// OK button handler.
		/// </summary>
		public void OnOK()
		{
			if (_callback != null)
			{
				bool different = false;

				List<int> modifiedRoll = new List<int>(_originalRoll);

				if (_lockedDieIndex != -1)
				{
					// The callback gets a copy with the locked die replaced, or null when nothing
					// changed. The original list is never modified.
					different = (_currentLockedDieValue != _originalRoll[_lockedDieIndex]);
					modifiedRoll[_lockedDieIndex] = _currentLockedDieValue;
				}

				if (different)
					_callback(modifiedRoll);
				else
					_callback(null);
			}

			Cleanup();
		}

		/// <summary>
		/// Cancel button handler.
		/// </summary>
		public void OnCancel()
		{
			// Cancel always reports null, meaning no modification.
			if (_callback != null)
				_callback(null);

			Cleanup();
		}

		/// <summary>
		/// Destroyed upon hide.
		/// </summary>
		private void OnDestroy()
		{
		}

		#region Serialized Variables

		/// <summary>
		/// The UI portrait to use. Typically provided via a game event.
		/// </summary>
		[SerializeField] private Image _portrait = null;

		/// <summary>
		/// Header.
		/// </summary>
		[SerializeField] private TMPro.TextMeshProUGUI _title = null;

		/// <summary>
		/// Overlay message.
		/// </summary>
		[SerializeField] private TMPro.TextMeshProUGUI _message = null;

		/// <summary>
		/// UI Die icons.
		/// </summary>
		[SerializeField] private Button[] _dieTargets = null;

		#endregion

		#region Volatile State Variables

		private List<int> _originalRoll;        // Roll passed in via Initialize
		private Action<List<int>> _callback;    // Callback passed in via Initialize

		private int _maxChange;                 // Max change to a roll permitted.

		private int _lockedDieIndex = -1;       // Locked die.
		private int _currentLockedDieValue = -2;// Locked die current value.

		#endregion
	}
}
