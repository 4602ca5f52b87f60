/*
 * Shows one row per player with a portrait and a vote icon. The player who called the showdown is
 * pre-marked as accepted, and Yes and No buttons appear only when the active player is not local.
 * A local vote is broadcast as a ShowdownPollResponse and also recorded through SetPlayerResponse,
 * which is public and takes any player index. A running answer count starts with the caller's
 * automatic yes; once it equals the player count the OK button appears, and OK runs the callback
 * passed to Initialize before Cleanup.
 */
using MIMELIO.Net.Payload;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    // The dialog which ask if remote players agree to let the host player do a showdown roll
    public class ShowdownPollDialog : Overlay
    {
        [SerializeField] private TextMeshProUGUI _title = null;
        [SerializeField] private TextMeshProUGUI _body = null;
        [SerializeField] private RectTransform[] _characterRows = null;
        [SerializeField] private Image[] _characterPortraits = null;
        [SerializeField] private Image[] _resultIcons = null;
        [SerializeField] private Sprite _resultPendingSprite = null;
        [SerializeField] private Color _resultPendingColor = Color.white;
        [SerializeField] private Sprite _resultAcceptedSprite = null;
        [SerializeField] private Color _resultAcceptedColor = Color.white;
        [SerializeField] private Sprite _resultRejectedSprite = null;
        [SerializeField] private Color _resultRejectedColor = Color.white;
        [SerializeField] private Button _voteYesButton = null;
        [SerializeField] private Button _voteNoButton = null;
        [SerializeField] private Button _okButton = null;

        private Action _okCallback;
        /// <summary>
        /// Indexed by player slot and sized to the maximum player count. _characterRows must not
        /// have more entries than that, or the hiding loop in Initialize writes past the end.
        /// </summary>
        private bool[] _responses = new bool[Constants.MaxPlayers];
        /// <summary>
        /// Counts answers, including the caller's automatic yes, and is compared with
        /// NumberOfPlayers to decide when OK appears.
        /// </summary>
        private int _responseCount = 0;

        public void Initialize(string title, string body, Action okCallback)
        {
            _okCallback = okCallback;

            _title.text = title;
            _body.text = body;
            var appManager = Core.AppManager.Instance;
            var session = Session.Instance;
            var gameState = session.GameState;

            // Rows, portraits and icons are all indexed by player slot, so each of these arrays
            // needs at least NumberOfPlayers entries.
            for (int i = 0; i < gameState.NumberOfPlayers; ++i)
            {
                var deckId = gameState.GetCharacterId(i);
                _characterRows[i].gameObject.SetActive(true);
                _characterPortraits[i].sprite = appManager.GetSquarePortrait(deckId, gameState.GetCharacterVariants(deckId));

                // Set the results for the player who called showdown is automatic accepted
                if (i != gameState.ActivePlayerIdx)
                {
                    // For other players, show them as undecided result and unanswered
                    _resultIcons[i].sprite = _resultPendingSprite;
                    _resultIcons[i].color = _resultPendingColor;
                    _responses[i] = false;
                }
                else
                {
                    // And show player who calls for showdown as accepted
                    _resultIcons[i].sprite = _resultAcceptedSprite;
                    _resultIcons[i].color = _resultAcceptedColor;
                    _responses[i] = true;
                }
            }
            // Hide the character slots who are not used in the game
            for (int i = gameState.NumberOfPlayers; i < _characterRows.Length; ++i)
            {
                _characterRows[i].gameObject.SetActive(false);
                _responses[i] = false;
            }

            // Who called for showdown gets no buttons, everyone else gets Yes and No buttons
            if (session.ActivePlayerIsLocal == true)
            {
                // OK stays hidden for everyone until all answers are in; SetPlayerResponse turns
                // it on.
                _okButton.interactable = false;
                _okButton.gameObject.SetActive(false);
                _voteYesButton.gameObject.SetActive(false);
                _voteYesButton.interactable = false;
                _voteNoButton.gameObject.SetActive(false);
                _voteNoButton.interactable = false;
            }
            else
            {
                _okButton.interactable = false;
                _okButton.gameObject.SetActive(false);
                _voteYesButton.gameObject.SetActive(true);
                _voteYesButton.interactable = true;
                _voteNoButton.gameObject.SetActive(true);
                _voteNoButton.interactable = true;
            }

            // Starts at 1 to count the caller's automatic acceptance, which never goes through
            // SetPlayerResponse.
            _responseCount = 1;
        }

        public void OnOK()
        {
            _okCallback?.Invoke();

            Cleanup();
        }

        public void OnYesButton()
        {
            int idx = Session.Instance.CurrentLocalPlayerIdx;
            // Besides the broadcast, the vote is applied to this dialog directly through
            // SetPlayerResponse.
            Session.Instance.Bridge.BroadcastMessage(new ShowdownPollResponse(true));
            SetPlayerResponse(idx, true);

            // Both buttons are hidden after one vote, so the local player answers only once.
            _voteYesButton.gameObject.SetActive(false);
            _voteYesButton.interactable = false;

            _voteNoButton.gameObject.SetActive(false);
            _voteNoButton.interactable = false;
        }

        public void OnNoButton()
        {
            int idx = Session.Instance.CurrentLocalPlayerIdx;
            Session.Instance.Bridge.BroadcastMessage(new ShowdownPollResponse(false));
            SetPlayerResponse(idx, false);

            _voteYesButton.gameObject.SetActive(false);
            _voteYesButton.interactable = false;

            _voteNoButton.gameObject.SetActive(false);
            _voteNoButton.interactable = false;
        }

        public void SetPlayerResponse(int playerIdx, bool response)
        {
            // Example with three players: the count starts at 1, the first answer makes it 2, and
            // the second makes it 3. That equals NumberOfPlayers, so OK appears.
            _responseCount += 1;
            _resultIcons[playerIdx].sprite = response ? _resultAcceptedSprite : _resultRejectedSprite;
            _resultIcons[playerIdx].color = response ? _resultAcceptedColor : _resultRejectedColor;
            _responses[playerIdx] = response;

            if(_responseCount == Session.Instance.GameState.NumberOfPlayers)
            {
                _okButton.gameObject.SetActive(true);
                _okButton.interactable = true;
            }
        }
    }
}
