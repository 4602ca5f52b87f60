using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    /// <summary>
    /// A modal dialog that presents a multi option selection of a number of characters.
    /// </summary>
    public class CharacterMultiSelectDialog : Overlay
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _body;
        [SerializeField] private CharacterMultiSelectButton[] _characterButtons;

        private bool _suppressEvents;
        private int _numSelections;
        private Action<List<Turn>> _okCallback;

        private List<Turn> _selections = new List<Turn>();
        private Dictionary<int, int> _buttonPlayerIdx = new Dictionary<int, int>();
        private Dictionary<int, int> _buttonCharacterIdx = new Dictionary<int, int>();

        /// <summary>
        /// Initializes the dialog with the necessary information.
        /// </summary>
        /// <param name="title">Text that appears at the top of the dialog.</param>
        /// <param name="body">Text that describes what the player is selecting and why.</param>
        /// <param name="includeSelf">True to allow current character to be selected.</param>
        /// <param name="selectPlayer">True to pick the player; false to pick the character.</param>
        /// <param name="numSelections">The number of selections in the multi-selection</param>
        /// <param name="okCallback">Called when the OK button is pressed.</param>
        public void Initialize(string title, string body, bool includeSelf, bool selectPlayer, int numSelections,
            Action<List<Turn>> okCallback, Func<CharacterId, bool> filter)
        {
            // Blocks button events while the buttons are being set up.
            _suppressEvents = true;
            _numSelections = numSelections;
            _okCallback = okCallback;

            _title.text = title;
            _body.text = body;

            Session session = Session.Instance;
            GameState gameState = session.GameState;

            List<Turn> turnOrder = gameState.TurnOrder;

            // pos is the next free button. It advances only for characters that pass both checks,
            // so the visible buttons stay packed from index 0. There must be at least as many
            // buttons as characters that pass.
            int pos = 0;
            for (int i = 0; i < turnOrder.Count; ++i)
            {
                Turn turn = turnOrder[i];

                CharacterId characterId = gameState.Players[turn.PlayerIdx].Characters[turn.CharacterIdx].Id;
                if (!includeSelf && gameState.IsCharacterActive(characterId))
                    continue;
                if (filter != null && !filter(characterId))
                    continue;

                _characterButtons[pos].Initialize(characterId);

                // These maps are never cleared here. Add throws ArgumentException if Initialize
                // runs a second time on the same instance.
                _buttonPlayerIdx.Add(pos, turn.PlayerIdx);
                _buttonCharacterIdx.Add(pos, turn.CharacterIdx);
                pos++;
            }

            // Hides the buttons that no character filled.
            for(int i = pos; i < _characterButtons.Length; i++)
            {
                _characterButtons[i].gameObject.SetActive(false);
            }

            _suppressEvents = false;
        }

        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        public void OnOK()
        {
            if (_okCallback != null)
            {
                // The callback receives the dialog's own _selections list, not a copy.
                _okCallback(_selections);
            }
            Cleanup();
        }

        /// <summary>
        /// The same character can be picked more than once. Each press appends a Turn, and the
        /// button shows how many times that pair appears, e.g. three presses on one button show 3.
        /// </summary>
        public void OnCharacterButton(int buttonIdx)
        {
            if (_suppressEvents) return;

            _suppressEvents = true;

            Turn t = new Turn() { PlayerIdx = _buttonPlayerIdx[buttonIdx], CharacterIdx = _buttonCharacterIdx[buttonIdx] };
            _selections.Add(t);
            int selectCounter = 0;
            for (int i = 0; i < _selections.Count; i++) {
                if (_selections[i].PlayerIdx == t.PlayerIdx && _selections[i].CharacterIdx == t.CharacterIdx)
                    selectCounter++;
            }
            _characterButtons[buttonIdx].SetCount(selectCounter);
            _suppressEvents = false;

			// The dialog commits by itself as soon as the number of picks equals _numSelections
			// exactly.
			if (_selections.Count == _numSelections) {
				OnOK ();
			}
           
        }

    }
}
