/*
 * Row view for one character's statistics, showing the portrait, a localized name, and the victory
 * and total counts. The portrait and name are filled from CharacterId only after the first
 * OnEnable. Before that, setting the id just stores it, and OnEnable fills the row.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;
using TMPro;

namespace MIMELIO.UI
{
    public class CharacterStats : MonoBehaviour
    {
        [SerializeField] private Image _portrait = null;
        [SerializeField] private LocalizedText _name = null;
        [SerializeField] private TextMeshProUGUI _victoryCount = null;
        [SerializeField] private TextMeshProUGUI _totalCount = null;

        private bool _ready = false;
        private CharacterId _characterId = CharacterId.Undefined;

        public CharacterId CharacterId
        {
            get { return _characterId; }
            set
            {
                // Setting the same id does nothing, so the row is not rebuilt.
                if (_characterId != value)
                {
                    Clear();
                    _characterId = value;
                    if(_ready == true)
                    {
                        Initialize();
                    }
                }
            }
        }

        protected void OnEnable()
        {
            Initialize();
            _ready = true;
        }

        private void Clear()
        {
            
            _characterId = CharacterId.Undefined;
        }

        public void SetCounts(int victoryCount, int totalCount)
        {
            _victoryCount.text = victoryCount.ToString();
            _totalCount.text = totalCount.ToString();
        }

        private void Initialize()
        {
            // An Undefined id leaves the portrait and name as they are.
            if (_characterId == CharacterId.Undefined)
                return;
            var characterDeck = Data.StaticData.CharacterDecks[(int)_characterId];
            var charKey = characterDeck.StringKey;
            // The name key is the deck's StringKey with -Name appended.
            _name.Key = charKey + "-Name";
            _portrait.sprite = Core.AppManager.Instance.GetSquarePortrait(CharacterId);
        }
    }
}
