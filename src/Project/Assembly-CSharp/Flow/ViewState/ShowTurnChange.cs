/*
 * Hands the turn to a player and character, choosing between hotseat play, the local network
 * player, and a remote player. Each branch can first show a turn-change cover whose callback runs
 * the matching start method, or run it directly when _skipCover is set. The hotseat and local
 * paths clear any fire-talent button, mark ready talents as armed (all of the player's characters
 * in a 2-player game, otherwise only the active one), and switch the hand view. Only the hotseat
 * path reassigns hero buttons and fires the tutorial trigger. Every start method ends with End.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Data;
using MIMELIO.UI;
using MIMELIO.TutorialScreen;
using MIMELIO.Messaging;

namespace MIMELIO.Flow.ViewState {
public class ShowTurnChange : ViewStateNode {
    private readonly int _playerIdx; // who is active?
    private readonly int _characterIdx; // which character is active?
    private readonly bool _skipCover; // skip covering the screen first?

    public ShowTurnChange(int playerIdx, int characterIdx, bool skipCover = false) {
        _playerIdx = playerIdx;
        _characterIdx = characterIdx;
        _skipCover = skipCover;
    }

    #region ViewSequencer.Node implementation

    public override void Start() {
        Session session = Session.Instance;
        GameState state = session.GameState;
        PlayScreenManager play = PlayScreenManager.Instance;

        HeroButton passButton = FindMainButton();
        // The pass counter is reset at every turn change, before any cover is shown.
        passButton.CounterValue = 0;

        if (state.IsLocalGame) {
            if (!_skipCover) {
                // The hotseat cover names the exact active character, while the network covers use
                // the player's first character.
                play.ShowTurnChangeCover(state.GetCharacterId(_playerIdx, _characterIdx), StartHotseatPlayer);
            } else {
                StartHotseatPlayer();
            }
        } else if (_playerIdx == session.CurrentLocalPlayerIdx) {
            if (!_skipCover) {
                Player player = state.Players[_playerIdx];
                play.ShowNetworkTurnChangeCover(player.Characters[0].Id, StartLocalNetworkPlayer);
            } else {
                StartLocalNetworkPlayer();
            }
        } else {
            if (!_skipCover) {
                Player player = state.Players[_playerIdx];
                play.ShowNetworkTurnChangeCover(player.Characters[0].Id, StartRemotePlayer);
            } else {
                StartRemotePlayer();
            }
        }
    }

    private void StartHotseatPlayer() {
        GameState state = Session.Instance.GameState;
        Player player = state.Players[_playerIdx];

        Table table = Table.Instance;
        table.DisableAnyFireTalentButton();

        // The 2-player and larger-game cases differ only in which characters get the armed icon.
        if (state.NumberOfPlayers == 2) {
            // 2 player game; show armed talent for all characters (no way to hide it since "pass" has enabled talent skipping)
            for (int i = 0; i < player.Characters.Length; i++) {
                Character character = player.Characters[i];
                if (character != null && character.TalentReady) {
                    table.EnableTalentArmedIcon(character.Id, true, false, null);
                }
            }
        } else {
            // more than 2 players; only show talents for currently active character; others need to click their button
            Character character = player.Characters[_characterIdx];
            if (character != null && character.TalentReady) {
                table.EnableTalentArmedIcon(character.Id, true, false, null);
            }
        }

        table.HandView.SwitchCharacter(_playerIdx, _characterIdx);
        // Only the hotseat path reassigns the hero buttons to the new player.
        table.AssignHeroButtons(_playerIdx, _characterIdx);

        if (TutorialManager.Exists) {
            TutorialManager.Instance.Trigger(TutorialTrigger.TurnChange); 
        }

        End();
    }

    private void StartLocalNetworkPlayer() {
        GameState state = Session.Instance.GameState;
        Player player = state.Players[_playerIdx];

        Table table = Table.Instance;
        table.DisableAnyFireTalentButton();

        if (state.NumberOfPlayers == 2) {
            // 2 player game; show armed talent for local characters
            for (int i = 0; i < player.Characters.Length; i++) {
                Character character = player.Characters[i];
                if (character != null && character.TalentReady) {
                    table.EnableTalentArmedIcon(character.Id, true, false, null);
                }
            }
        } else {
            // more than 2 players; only show talents for currently active character
            Character character = player.Characters[_characterIdx];
            if (character != null && character.TalentReady) {
                table.EnableTalentArmedIcon(character.Id, true, false, null);
            }
        }

        table.HandView.SwitchCharacter(_playerIdx, _characterIdx);
        // Unlike the hotseat path, the hero buttons are left as they are, and the local player is
        // highlighted instead.
        table.HighlightLocalPlayer();

        End();
    }

    private void StartRemotePlayer() {
        Table table = Table.Instance;
        // A remote turn only moves the highlight; the hand view and talent icons are not touched.
        table.HighlightRemotePlayer(_playerIdx);

        End();
    }

    #endregion
}
}
