/*
 * Holds the Inspector references for a game browser panel: a book deck display and picker, minimum
 * and maximum player sliders with value labels, a scrolling list with a SteamGameListEntry row
 * template, and a connect button. Its public methods are entry points for UI events and for the
 * join screen's ScreenManager, which calls OnBackButton while this panel is active.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO;
using MIMELIO.AssetList;
using MIMELIO.Data;
using MIMELIO.UI;
using TMPro;


namespace MIMELIO.JoinInternetGameScreen
{
    public class SteamGamesPanel: MonoBehaviour
    {
        [Header("Filters")]
        [SerializeField] private BookDeckOptionDisplay _deckDisplay     = null;
        [SerializeField] private BookDeckPicker     _bookDeckPicker     = null;
        [SerializeField] private Slider	            _minPlayersSlider   = null;
        [SerializeField] private TextMeshProUGUI	_minPlayersValue    = null;
        [SerializeField] private Slider             _maxPlayersSlider   = null;
        [SerializeField] private TextMeshProUGUI    _maxPlayersValue    = null;

        [SerializeField] private ScrollRect         _gameList           = null;
        [SerializeField] private SteamGameListEntry _listEntryTemplate  = null;

        [SerializeField] private Button	            _connectButton      = null;

        /// <summary>
        /// A private parameterless wrapper that only forwards to OnBackButton.
        /// </summary>
        private void BackButtonHandler()
        {
            OnBackButton();
        }

        public void OnBackButton()
        {
        }

        public void OnConnectButton()
        {
        }

        public void OnConnectValueChange()
        {
        }

        public void OnSelectedServerChanged(bool isOn)
        {
        }

        public void ShowBookPicker()
        {
        }

        public void HideBookPicker()
        {
        }

        public void OnMinPlayersChanged(float value)
        {
        }

        public void OnMaxPlayersChanged(float value)
        {
        }
    }
}
