/*
 * Shows a showdown poll overlay and tracks each player's answer in two arrays sized to the maximum
 * player count. The constructor marks the active player as already answered with true. Answers
 * received before Start are replayed onto the overlay once it is shown. The node ends when the
 * overlay invokes its callback.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.UI;

namespace MIMELIO.Flow.ViewState
{
    public class PromptPollEnterShowdown : ViewStateNode
    {
        /// <summary>
        /// Per-player flag that an answer has arrived, indexed by player index.
        /// </summary>
        bool[] _receivedResponses = new bool[Constants.MaxPlayers];
        bool[] _responses = new bool[Constants.MaxPlayers];

        public PromptPollEnterShowdown()
        {
            var gameState = Session.Instance.GameState;

            for (var i=0; i<Constants.MaxPlayers; i++)
            {
                // The active player's entry starts true in both arrays; every other entry starts
                // false.
                _responses[i] = gameState.ActivePlayerIdx == i;
                _receivedResponses[i] = gameState.ActivePlayerIdx == i;
            }
        }

        public override void Start()
        {
            var gameState = Session.Instance.GameState;
            CharacterDeck characterDeck = StaticData.CharacterDecks[(int)gameState.ActiveCharacterId];
            string characterName = LocalizationManager.GetString(StringDomain.CharDeck, characterDeck.StringKey + "-Name");
            string title = LocalizationManager.GetString(StringDomain.UI, "Play-Prompt-Poll-Enter-Showdown-Title");
            // A deck Number above 1 selects the plural body text; otherwise the singular text is
            // used.
            string bodyKey = "Play-Prompt-Poll-Enter-Showdown-Body-" + (characterDeck.Number > 1 ? "Plural" : "Singular");
            string body = string.Format(LocalizationManager.GetString(StringDomain.UI, bodyKey), characterName);
            OverlayManager overLayManager = OverlayManager.Instance;

            overLayManager.ShowShowdownPoll(title, body, delegate () { End(); });

            // Replays stored answers onto the new overlay for non-active players below
            // NumberOfPlayers whose received flag is set.
            for (var i=0; i<gameState.NumberOfPlayers; i++)
            {
                if (i != gameState.ActivePlayerIdx && _receivedResponses[i])
                {
                    overLayManager.SetShowdownPollResponse(i, _responses[i]);
                }
            }
        }

        /// <summary>
        /// Stores a player's answer and shows it on the overlay. playerIdx must be below
        /// Constants.MaxPlayers.
        /// </summary>
        public void ReceivePlayerResponse(int playerIdx, bool response)
        {
            _responses[playerIdx] = response;
            _receivedResponses[playerIdx] = response;
            OverlayManager.Instance.SetShowdownPollResponse(playerIdx, response);
        }

    }
}
