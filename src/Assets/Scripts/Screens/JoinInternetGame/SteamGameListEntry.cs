/*
 * Declares the serialized references for one game-list row: name, current and total player counts,
 * table talk, difficulty, a book image with a localized title, and character images, with five
 * slots by default. SteamLobbyInfo is an empty type, and neither type defines methods.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO;
using MIMELIO.UI;
using TMPro;


namespace MIMELIO.JoinInternetGameScreen
{
    public class SteamGameListEntry: MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI    _nameField              = null;
        [SerializeField] private TextMeshProUGUI    _currentPlayerCountField    = null;
        [SerializeField] private TextMeshProUGUI    _numberOfPlayersField   = null;
        [SerializeField] private TextMeshProUGUI    _tableTalkField         = null;
        [SerializeField] private TextMeshProUGUI    _difficultyField        = null;
        [SerializeField] private Image              _bookImage              = null;
        [SerializeField] private LocalizedText      _bookText               = null;
        [SerializeField] private Image[]            _characterImages        = new Image[5];
    }


    public class SteamLobbyInfo
    {
    }
}
