/*
 * Lets the playing character use another character's stunt. A local player is prompted to choose a
 * stunt card. CharactersSelected marks Molly Carpenter's own stunt used when she is the player,
 * logs the use, and stages the chosen stunt's play state created for _characterId, so that state
 * runs next on behalf of the user. An empty selection cancels the stunt use.
 */
using System;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayTalentedHolomancer : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;

        public PlayTalentedHolomancer(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var session = Session.Instance;

            if (session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptSelectStuntCard(
                    StringDomain.CharDeck,
                    "MY-Stunt-Title",
                    "Special-Talented-Holomancer-Prompt",
                    false, true));
            }
        }

        public override void EndGame()
        {
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                End();
            }
        }

        /// <summary>
        /// A character qualifies when its stunt reports it can be played by _characterId and has
        /// not been used yet.
        /// </summary>
        public bool FilterValidCharacters(CharacterId characterId)
        {
            var game = Session.Instance.GameState;

            var character = game.GetCharacterForId(characterId);

            var charData = StaticData.CharacterDecks[(int)characterId];

            var stunt = charData.Stunt;

            return stunt.CanBePlayedBy(_characterId) && !character.StuntUsed;
        }

        public void HandleMessage(CharactersSelected message)
        {
            var game = Session.Instance.GameState;

            if (message.Characters.Count > 0)
            {
                if (_characterId == CharacterId.MollyCarpenter)
                {
                    var stuntCharacter = game.GetCharacterForId(_characterId);
                    stuntCharacter.StuntUsed = true;
                    // The flip here is staged rather than queued, and IsMollyUsingStunt is set on
                    // the game state as well.
                    ViewSequencer.Instance.StageState(new FlipStuntCard(_characterId, true));

                    game.IsMollyUsingStunt = true;
                }

                var turn = message.Characters[0];
                var characterId = game.GetCharacterId(turn.PlayerIdx, turn.CharacterIdx);
                var charData = StaticData.CharacterDecks[(int)characterId];

                var stunt = charData.Stunt;

                GameLog.Instance.LogUseStunt(_characterId, characterId);

                // The chosen stunt creates its play state for _characterId, which is staged before
                // this node ends.
                PlaySequencer.Instance.StageState(stunt.CreatePlayState(_characterId));

                End();
            }
            else
            {
                PlayerActionHelper.CancelStuntUse();
                End();
            }
        }
    }
}
