/*
 * A local player is prompted to use or cancel the stunt. On StuntUsed, Susan Rodriguez's stunt is
 * marked used when she is the player, the character named in the message is staged to draw one
 * card, and a turn for that character is staged to start. StuntCanceled cancels the stunt use.
 * Both messages end the node.
 */
using System;
using UnityEngine;

using MIMELIO.Events;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayTimelyAssist : PlayStateNode
    {
        [SerializeField] public CharacterId _characterId;

        public PlayTimelyAssist(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            this.RegisterHandlers(this);

            var session = Session.Instance;

            if (session.ActivePlayerIsLocal)
            {
                ViewSequencer.Instance.EnqueueState(new PromptTimelyAssist());
            }
        }

        public override void EndGame()
        {
            if (!Session.Instance.ActivePlayerIsLocal)
            {
                End();
            }
        }

        ///! Use stunt
        public void HandleMessage(StuntUsed message)
        {
            var game = Session.Instance.GameState;

            if (_characterId == CharacterId.SusanRodriguez)
            {
                var stuntCharacter = game.GetCharacterForId(CharacterId.SusanRodriguez);
                stuntCharacter.StuntUsed = true;
                ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.SusanRodriguez, true));
            }

            // The draw is staged before StartTurn, so the card is in hand when that character's
            // turn begins.
            StageState(new DrawCards(message.Turn.PlayerIdx, message.Turn.CharacterIdx, 1));

            var stuntCharacterId = game.GetCharacterId(message.Turn.PlayerIdx, message.Turn.CharacterIdx);
            // The turn index is found through the character id, since StartTurn takes a turn index
            // rather than player and character slots.
            var stuntCharacterTurnIdx = game.GetTurnIdxForCharacterId(stuntCharacterId);

            StageState(new StartTurn(stuntCharacterTurnIdx, false));
            End();
        }

        ///! Cancel stunt
        public void HandleMessage(StuntCanceled message)
        {
            PlayerActionHelper.CancelStuntUse();
            End();
        }
    }
}
