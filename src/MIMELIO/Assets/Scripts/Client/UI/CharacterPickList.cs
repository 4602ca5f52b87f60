/*
 * Lists every enabled character deck as a toggle item, plus a random option, for choosing the
 * character in one player slot. InitializeCharacterOptions clones the random item once per deck.
 * SetPlayerSlot marks characters held in other slots unavailable and selects the slot's current
 * character. Items report user picks back through OnItemSelected, which raises the
 * selection-changed event.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using MIMELIO.Data;
using MIMELIO.Core;

namespace MIMELIO.UI
{
    public class CharacterPickList : MonoBehaviour
    {
        [Serializable]
        public class SelectionChangedEvent : UnityEvent<CharacterId> { }

        [SerializeField] private Transform _itemParent;
        [SerializeField] private CharacterPickListItem _randomOption;
        [SerializeField] private SelectionChangedEvent _onSelectionChanged = new SelectionChangedEvent();

        private List<CharacterPickListItem> _characterOptions = new List<CharacterPickListItem>();

        /// <summary>
        /// Reached from items through SendMessageUpwards; picking the id that is already selected
        /// raises no event.
        /// </summary>
        public void OnItemSelected(CharacterId characterId)
        {
            if(_selection == characterId)
                return;

            _selection = characterId;
            _onSelectionChanged.Invoke(characterId);
        }
        private CharacterId _selection = CharacterId.Undefined;


        public void SetPlayerSlot(int playerIndex, int slot, GameState gameState)
        {
            // re-enable available option list
            for (int i = 0; i < _characterOptions.Count; i++)
            {
                // Locked items are left alone, and their Available setter ignores changes anyway.
                if(!_characterOptions[i].Locked)
                    _characterOptions[i].Available = true;
            }

            // player, you can not play with twin selfs (otherwise projection job could be messed up)
            for (int i = 0; i < gameState.NumberOfPlayers; i++)
            {
                Player player = gameState.Players[i];
                for (int j = 0; j < player.Characters.Length; j++)
                {
                    // The slot being edited is skipped so that its own character stays selectable.
                    if (i == playerIndex && j == slot)
                        continue;

                    if (player.Characters[j].Id != CharacterId.Undefined)
                    {
                        CharacterId id = player.Characters[j].Id;
                        CharacterPickListItem option = _characterOptions.Find(o => o.CharacterId == id);
                        if (option != null)
                            option.Available = false;
                    }
                }
            }

            // Storing the selection here, and setting Selected through the item setter that
            // suppresses events, keeps this restore from raising the selection-changed event.
            _selection = gameState.Players[playerIndex].Characters[slot].Id;
            if (_selection == CharacterId.Undefined)
            {
                _randomOption.Selected = true;
            }
            else
            {
                _characterOptions.Find(o => o.CharacterId == _selection).Selected = true;
            }
        }

        public void InitializeCharacterOptions()
        {
            // Options are built only once; later calls return at once, so both Start and outside
            // callers can invoke this.
            if (_characterOptions.Count != 0)
                return;

            for (int i = 0, ie = StaticData.CharacterDecks.Length; i < ie; ++i)
            {
                if (StaticData.CharacterDecks[i] == null || StaticData.CharacterDecks[i].Enabled == false)
                    continue;

                // The random option serves as the template; index i becomes the CharacterId, so
                // option ids match deck indices.
                CharacterPickListItem item = UnityEngine.Object.Instantiate(_randomOption);
                item.CharacterId = (CharacterId)i;
                item.Selected = false;
                item.transform.SetParent(_itemParent, false);
                _characterOptions.Add(item);
            }

            _randomOption.CharacterId = CharacterId.Undefined;
        }

        private void Start()
        {
            if(_characterOptions.Count == 0)
            {
                InitializeCharacterOptions();
            }
        }
    }
}
