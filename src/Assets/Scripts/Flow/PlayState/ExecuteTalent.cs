/*
 * Plays a character talent for the active player after checking any dice-roll requirement and
 * obstacle blocks. Start rolls one die when a target with RollToUseTalent is found or the game
 * state requires a roll. It shows the roll and any blocked roll, and ends the node if the roll was
 * blocked. In a two-player game both of the active player's characters are considered: the player
 * is prompted when both talents are free and playable, and otherwise one is selected
 * automatically. In other games the active character's talent is used. SelectTalent stages the
 * talent's play state or shows it as unplayable and then ends the node; a SelectTalent message
 * feeds the prompted choice back into it.
 */
using System;
using System.Collections.Generic;
using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Flow.PlayState {
    [Serializable]
    public class ExecuteTalent : PlayStateNode {
        private ViewStateNode _selectTalentState;
        
        public ExecuteTalent() { }

        public override void Start() {
            this.RegisterHandlers(this);

            var session = Session.Instance;
            var gameState = session.GameState;
            var viewSequencer = ViewSequencer.Instance;

            if (gameState.FindTargetWithSpecial<RollToUseTalent>(out TargetState targetWithAbility) || gameState.RollRequiredForTalent) {
                // The roll can be required by the game-state flag alone, with no target found,
                // which is why targetWithAbility is checked for null.
                if (targetWithAbility != null && !targetWithAbility.Inactive) {
                    viewSequencer.EnqueueState(new ShowDetailCard(targetWithAbility, true));
                }
                var rolls = session.GetDiceRoll(1);
                var blockedRolls = new List<int>(1);
                TargetState blocking;
                bool rollPrevented = gameState.ModifyDiceRoll(DiceRollType.All, rolls, blockedRolls, out blocking);
                viewSequencer.EnqueueState(new ShowDiceRoll(gameState.ActiveCharacterId, 1, rolls));
                GameLog.Instance.LogDiceRoll(gameState.ActiveCharacterId, rolls);
                if (rollPrevented) {
                    viewSequencer.EnqueueState(new ShowDetailCard(blocking, true));
                    viewSequencer.EnqueueState(new ShowDiceRoll(gameState.ActiveCharacterId, 1, blockedRolls));
                }
                // A first blocked-roll entry of -1 ends the node without playing a talent.
                if (blockedRolls[0] == -1) {
                    End();
                    return;
                }
            }

            // The two characters are read as Characters[0] and Characters[1] of the active player.
            if (gameState.NumberOfPlayers == 2) {
                Player player = gameState.Players[gameState.ActivePlayerIdx];
                var hand1 = player.Characters[0].Id;
                var hand2 = player.Characters[1].Id;
                var talent1 = StaticData.CharacterDecks[(int)hand1].Talent;
                var talent2 = StaticData.CharacterDecks[(int)hand2].Talent;
                var blocked1 = gameState.IsTalentBlockedByObstacle(hand1, out var blocker1);
                if (blocked1) {
                    viewSequencer.EnqueueState(new ShowDetailCard(blocker1, true));
                }
                var blocked2 = gameState.IsTalentBlockedByObstacle(hand2, out var blocker2);
                // A blocker shared by both characters is shown only once.
                if (blocked2 && blocker2 != blocker1) {
                    viewSequencer.EnqueueState(new ShowDetailCard(blocker2, true));
                }

                if (blocked1 && blocked2) {
                    // This should never happen
                    End();
                } else if (!blocked1 && !blocked2 && talent1.CanBePlayed && talent2.CanBePlayed) {
                    PromptTalentSelection();
                } else if(!blocked1 && talent1.CanBePlayed) { // playable
                    SelectTalent(hand1);
                } else if(!blocked2 && talent2.CanBePlayed) { // playable
                    SelectTalent(hand2);
                } else { // unplayable
                    // Neither talent can be used. The notice names only the first character.
                    viewSequencer.EnqueueState(new TalentUnplayable(hand1));
                    End();
                }
            } else {
                SelectTalent(gameState.ActiveCharacterId);
            }

        }

        /// <summary>
        /// Restart only prompts again and does not rerun Start, so the dice roll is not repeated.
        /// </summary>
        protected override void Restart() {
            this.RegisterHandlers(this);
            PromptTalentSelection();
        }

        public override void EndGame() {
            if (!Session.Instance.ActivePlayerIsLocal) {
                if (_selectTalentState != null) {
                    _selectTalentState.End();
                    _selectTalentState = null;
                }
                End();
            }
        }

        public void HandleMessage(SelectTalent message) {
            // SelectTalent ends this node. The selection view is closed afterwards.
            SelectTalent(message.CharacterId);
            if(_selectTalentState != null) {
                _selectTalentState.End();
            }
            _selectTalentState = null;
        }

        private void PromptTalentSelection() {
            // The local active player gets the selection view. Other clients get a waiting view
            // that a SelectTalent message closes later.
            if (Session.Instance.ActivePlayerIsLocal) {
                _selectTalentState = new SelectTalentToPlay();
                ViewSequencer.Instance.EnqueueState(_selectTalentState);
            } else {
                _selectTalentState = new WaitForSelectTalent();
                ViewSequencer.Instance.EnqueueState(_selectTalentState);
            }
        }

        private void SelectTalent(CharacterId characterId) {
            Talent talent = StaticData.CharacterDecks[(int)characterId].Talent;
            // The block is checked again here, so a choice made through the prompt is still
            // stopped by an obstacle.
            var blocked = Session.Instance.GameState.IsTalentBlockedByObstacle(characterId, out var blocker);
            if (blocked) {
                ViewSequencer.Instance.EnqueueState(new ShowDetailCard(blocker, true));
                End();
                return;
            }
            if (talent.CanBePlayed) {
                GameLog.Instance.LogPlayTalent(Session.Instance.GameState.ActiveCharacterId, characterId);
                if (characterId != CharacterId.MichaelCarpenter && characterId != CharacterId.MollyCarpenter) { // Do not show talent cards for carpenters because it is confusing to do so
                    ViewSequencer.Instance.EnqueueState(new ShowDetailCard(characterId, false, true));
                }
                // The talent supplies its own play state, which is staged before this node ends.
                PlaySequencer.Instance.StageState(talent.CreatePlayState());
            } else {
                ViewSequencer.Instance.EnqueueState(new TalentUnplayable(characterId));
            }
            End();
        }
    }
}
