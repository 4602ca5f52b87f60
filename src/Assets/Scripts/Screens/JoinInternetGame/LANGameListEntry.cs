/*
 * Shows one game discovered on the local network as a selectable row, with the host's name, player
 * counts, localized difficulty and table-talk labels, book art, and up to five character
 * portraits. Assigning HostInfo stores the record and fills every text field, passing the name
 * through Util.SanitizeName first. The list panel then supplies the book art and portraits.
 * CurrentPlayers and NumberOfPlayers write into the stored record and refresh only their own
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MIMELIO.UI;
using MIMELIO.Data;
using MIMELIO.Core;
using MIMELIO.Gameplay;

namespace MIMELIO.JoinInternetGameScreen
{
    /// <summary>
    /// This is used as an element in the LAN games list
    /// </summary>
    public class LANGameListEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameField;
        public string Name
        {
            get
            {
                return _nameField.text;
            }

            // Writes the text exactly as given; unlike the HostInfo setter, it does not pass the
            // value through Util.SanitizeName.
            set
            {
                _nameField.text = value;
            }
        }
        [SerializeField] private TextMeshProUGUI _currentPlayerCountField;
        [SerializeField] private TextMeshProUGUI _numberOfPlayersField;
        [SerializeField] private TextMeshProUGUI _tableTalkField;
        [SerializeField] private TextMeshProUGUI _difficultyField;
        [SerializeField] private Image           _bookImage;
        [SerializeField] private LocalizedText   _bookText;

        private GameHostInformation _hostInfo;

        [SerializeField] private Image[] _characterImages = new Image[5];

        public GameHostInformation HostInfo
        {
            get
            {
                return _hostInfo;
            }

            set
            {
                _hostInfo = value;
                // The advertised host name is sanitized before display, because it comes from
                // another machine's broadcast.
                _nameField.text = Util.SanitizeName(_hostInfo.Name);
                _currentPlayerCountField.text = _hostInfo.CurrentPlayers.ToString();
                _numberOfPlayersField.text = _hostInfo.NumberOfPlayers.ToString();
                _difficultyField.text = LocalizationManager.GetString(StringDomain.UI, "Difficulty-" + _hostInfo.Difficulty);
                _tableTalkField.text  = LocalizationManager.GetString(StringDomain.UI, "TableTalkMode-" + _hostInfo.TableTalkMode);
            }
        }

        public void SetBookSpriteAndTitle(Sprite sprite, string titleKey)
        {
            _bookImage.sprite = sprite;
            _bookText.Key = titleKey;
        }

        /// <summary>
        /// The index must fall within the portrait array, which holds five slots by default.
        /// Setting a portrait also re-activates a slot that was hidden earlier.
        /// </summary>
        public void SetCharacterPortrait(int idx, Sprite sprite)
        {
            _characterImages[idx].gameObject.SetActive(true);
            _characterImages[idx].sprite = sprite;
        }

        public void DisableCharacterPortrait(int idx)
        {
            _characterImages[idx].gameObject.SetActive(false);
        }

        public int CurrentPlayers
        {
            get { return _hostInfo.CurrentPlayers; }
            // Updates the shared host record as well as the label, so the panel's dictionary sees
            // the same count.
            set { _hostInfo.CurrentPlayers = value; _currentPlayerCountField.text = _hostInfo.CurrentPlayers.ToString(); }
        }

        public int NumberOfPlayers
        {
            get { return _hostInfo.NumberOfPlayers; }
            set { _hostInfo.NumberOfPlayers = value; _numberOfPlayersField.text = _hostInfo.NumberOfPlayers.ToString(); }
        }
    }
}
