/*
 * On removal, stages three things in order: one draw for the active player and character, one draw
 * for the character whose turn precedes the current one, and 2 effect damage to the stored
 * _nicodemus value.
 */
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Card
{
    public class JudasNoose : TargetSpecial
    {
        private readonly int _nicodemus;

        public JudasNoose(int nicodemus)
        {
            _nicodemus = nicodemus;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            GameState gameState = s.GameState;

            PlaySequencer.Instance.StageState(new PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));

            int prevIdx = gameState.TurnIdx - 1;
            // TurnIdx 0 wraps to the last turn, so with four turns the previous index is 3.
            if (prevIdx < 0)
            {
                prevIdx = gameState.TurnOrder.Count - 1;
            }
            CharacterId prevCharacter = gameState.GetCharacterIdForTurnIdx(prevIdx);

            PlaySequencer.Instance.StageState(new PlayState.DrawCards(prevCharacter, 1));
            PlaySequencer.Instance.StageState(new PlayState.ApplyEffectDamage(_nicodemus, 2));
        }
    }
}
