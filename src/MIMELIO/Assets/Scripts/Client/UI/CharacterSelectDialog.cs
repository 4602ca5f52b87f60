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
    /// A modal dialog that presents a selection of a character.
    /// </summary>
    public class CharacterSelectDialog : Overlay
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _body;
        [SerializeField] private Toggle[] _characterToggles;
        [SerializeField] private Image[] _characterPortraits;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _cancelButton;

        private bool _suppressEvents;
        private int _minSelections;
        private int _maxSelections;
        private Action<List<Turn>> _okCallback;
        private Action _cancelCallback;

        private HashSet<Toggle> _activeToggles = new HashSet<Toggle>();
        private Dictionary<Toggle, int> _togglePlayerIdx = new Dictionary<Toggle, int>();
        private Dictionary<Toggle, int> _toggleCharacterIdx = new Dictionary<Toggle, int>();

        /// <summary>
        /// Initializes the dialog with the necessary information.
        /// </summary>
        /// <param name="title">Text that appears at the top of the dialog.</param>
        /// <param name="body">Text that describes what the player is selecting and why.</param>
        /// <param name="includeSelf">True to allow current character to be selected.</param>
        /// <param name="selectPlayer">True to pick the player; false to pick the character.</param>
        /// <param name="minSelections">The minimum number of selections allowed.</param>
        /// <param name="maxSelections">The maximum number of selections allowed.</param>
        /// <param name="okCallback">Called when the OK button is pressed.</param>
        /// <param name="canCancel">True to allow the player to cancel the dialog.</param>
        /// <param name="cancelCallback">Called when the Cancel button is pressed.</param>
        /// <param name="filter">Only create options for items that match the given filter.</param>
        public void Initialize(string title, string body, bool includeSelf, bool selectPlayer,
            int minSelections, int maxSelections, Action<List<Turn>> okCallback, bool canCancel, Action cancelCallback,
            Func<CharacterId, bool> filter)
        {
            _suppressEvents = true;
            _minSelections = minSelections;
            _maxSelections = maxSelections;
            _okCallback = okCallback;
            _cancelCallback = cancelCallback;

            _title.text = title;
            _body.text = body;
            Session session = Session.Instance;
            GameState gameState = session.GameState;

            List<Turn> turnOrder = gameState.TurnOrder;

            int pos = 0;
            for (int i = 0; i < turnOrder.Count; ++i)
            {
                Turn turn = turnOrder[i];
                // One option per turn entry, except when picking characters in a two-player game.
                // In that case each turn entry expands to every character of that player, indexed
                // by j.
                if (selectPlayer || gameState.NumberOfPlayers != 2)
                {
                    CharacterId characterId = gameState.Players[turn.PlayerIdx].Characters[turn.CharacterIdx].Id;
                    if (!includeSelf && gameState.IsCharacterActive(characterId))
                        continue;

                    if (filter != null && !filter(characterId))
                        continue;

                    // Portraits and toggles are parallel arrays. Both must hold at least as many
                    // entries as the options produced.
                    _characterPortraits[pos].sprite = AppManager.Instance.GetSquarePortrait(characterId, gameState.GetCharacterVariants(characterId));
                    // These maps are never cleared here. Add throws ArgumentException if
                    // Initialize runs a second time on the same instance.
                    _togglePlayerIdx.Add(_characterToggles[pos], turn.PlayerIdx);
                    _toggleCharacterIdx.Add(_characterToggles[pos], turn.CharacterIdx);
                    pos++;
                }
                else
                {
                    Player player = gameState.Players[turn.PlayerIdx];
                    for (int j = 0; j < player.Characters.Length; j++)
                    {

                        CharacterId characterId = gameState.Players[turn.PlayerIdx].Characters[j].Id;
                        if (!includeSelf && gameState.IsCharacterActive(characterId))
                            continue;
                        if (filter != null && !filter(characterId))
                            continue;

                        _characterPortraits[pos].sprite = AppManager.Instance.GetSquarePortrait(characterId, gameState.GetCharacterVariants(characterId));
                        _togglePlayerIdx.Add(_characterToggles[pos], turn.PlayerIdx);
                        _toggleCharacterIdx.Add(_characterToggles[pos], j);
                        pos++;
                    }
                }

            }

            // Hides the toggles that no option filled.
            for (int i = pos; i < _characterToggles.Length; i++)
            {
                _characterToggles[i].gameObject.SetActive(false);
            }

            // OK starts disabled and is re-evaluated only when a toggle changes, even when
            // minSelections is 0.
            _okButton.interactable = false;
            _suppressEvents = false;

            // Hidden unless canCancel is true.
            _cancelButton.gameObject.SetActive(canCancel);
        }

        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        public void OnOK()
        {
            List<Turn> turns = new List<Turn>();
            // HashSet enumeration order is unspecified, so the turns do not follow the order of
            // selection.
            foreach (Toggle tog in _activeToggles)
            {
                turns.Add(new Turn() { PlayerIdx = _togglePlayerIdx[tog], CharacterIdx = _toggleCharacterIdx[tog] });
            }
            
            if (_okCallback != null)
            {
                _okCallback(turns);
            }
            Cleanup();
        }

        /// <summary>
        /// Called when the Cancel button is pressed.
        /// </summary>
        public void OnCancel()
        {
            if(_cancelCallback != null)
            {
                _cancelCallback();
            }
            Cleanup();
        }

        public void OnCharacterToggle(int index)
        {
            // Setting isOn from code below raises OnValueChanged again. This flag stops that
            // re-entry.
            if (_suppressEvents) return;
            _suppressEvents = true;

            Toggle tog = _characterToggles[index];
            bool isOn = tog.isOn;

            if (isOn)
            {
                // With a limit of 1, a new pick switches the previous toggle off, which gives
                // radio-button behaviour.
                if (_maxSelections == 1 && _activeToggles.Count == 1)
                {
                    foreach (Toggle tog2 in _activeToggles)
                        tog2.isOn = false;
                    _activeToggles.Clear();
                }

                _activeToggles.Add(tog);
            }
            else
            {
                _activeToggles.Remove(tog);
            }

            // OK is enabled once at least _minSelections toggles are on.
            _okButton.interactable = _activeToggles.Count >= _minSelections;

            // For limits above 1, reaching the cap disables every unchecked toggle, and dropping
            // below it re-enables them all. For example, with a limit of 3 the third pick locks
            // the rest, and unchecking one unlocks them.
            if(_maxSelections > 1)
            {
                if (_activeToggles.Count == _maxSelections)
                {
                    for (int i = 0; i < _characterToggles.Length; i++)
                    {
                        _characterToggles[i].interactable = _characterToggles[i].isOn;
                    }
                }
                else
                {
                    for (int i = 0; i < _characterToggles.Length; i++)
                    {
                        _characterToggles[i].interactable = true;
                    }
                }
            }

            _suppressEvents = false;
        }
    }
}
