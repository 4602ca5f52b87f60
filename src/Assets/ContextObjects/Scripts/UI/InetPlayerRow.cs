/*
 * Holds one player's row in an online lobby: a name text and a ready toggle that the properties
 * read and write directly, plus the row's character displays and client id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI {
    public class InetPlayerRow : MonoBehaviour {
        [SerializeField]
        private TextMeshProUGUI _playerNameField;
        [SerializeField]
        private Toggle _readyToggle;
        [SerializeField]
        private int _playerIndex;
        [SerializeField]
        public CharacterRowDisplay[] CharacterRows;
        /// <summary>
        /// Filled in at runtime; NonSerialized keeps it out of saved scene data.
        /// </summary>
        [System.NonSerialized]
        public string ClientId;

        //-- Monobehaviour Callbacks -----

        public string PlayerName {
            get {
                return _playerNameField.text;
            }
            set {
                _playerNameField.text = value;
            }
        }

        public bool ReadyToStart {
            get {
                return _readyToggle.isOn;
            }
            set {
                _readyToggle.isOn = value; 
            }
        }
    }
}
