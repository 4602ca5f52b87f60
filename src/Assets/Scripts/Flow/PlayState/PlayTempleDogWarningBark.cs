/*
 * Resets one character's used stunt. A local player is prompted to choose a character, and the
 * filter offers only characters whose stunt is already used. On a selection, Mouse's own stunt is
 * marked used when Mouse is the player, the chosen character's stunt is set unused and flipped
 * face up, and the turn advances. An empty selection cancels the stunt use.
 */
using System;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

using MessageCardDeckId = MIMELIO.Data.PlayerCardId;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayTempleDogWarningBark : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;

        public PlayTempleDogWarningBark(CharacterId characterId)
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
                    "MO-Stunt-Title",
                    "Special-Temple-Dog-Warning-Bark-Prompt",
                    true, true));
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
        /// True only for characters whose stunt is already used, the only ones this effect can
        /// reset.
        /// </summary>
        public bool FilterValidCharacters(CharacterId characterId)
        {
            var game = Session.Instance.GameState;

            var character = game.GetCharacterForId(characterId);

            return character.StuntUsed;
        }

        public void HandleMessage(CharactersSelected message)
        {
            var game = Session.Instance.GameState;

            if (message.Characters.Count > 0)
            {
                if (_characterId == CharacterId.Mouse)
                {
                    var stuntCharacter = game.GetCharacterForId(_characterId);
                    stuntCharacter.StuntUsed = true;
                    ViewSequencer.Instance.EnqueueState(new FlipStuntCard(_characterId, true));
                }

                var turn = message.Characters[0];
                var characterId = game.GetCharacterId(turn.PlayerIdx, turn.CharacterIdx);

                var character = game.GetCharacterForId(characterId);

                // The reset runs after the user's own stunt is marked, so if both are the same
                // character the stunt ends up unused.
                character.StuntUsed = false;
                ViewSequencer.Instance.EnqueueState(new FlipStuntCard(characterId, false));

                PlaySequencer.Instance.EnqueueState(new AdvanceTurn());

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
