/*
 * When removed, stages two effects for the active character, in order. First a draw from the
 * discard pile to hand, then 2 effect damage to the target at index SkavisAgent.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class PsychicLinkWithElaine : TargetSpecial {
        public PsychicLinkWithElaine(int skavisAgent) {
            this.SkavisAgent = skavisAgent;
        }

        public int SkavisAgent { private get; set; }

        public override void OnRemove() {
            Session session = Session.Instance;
            // Builds the character id from the active player and character indices stored in the
            // game state.
            CharacterId characterId = Session.Instance.GameState.GetCharacterId(session.GameState.ActivePlayerIdx, session.GameState.ActiveCharacterIdx);
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawFromDiscardToHand(characterId));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(this.SkavisAgent, 2));
        }
    }
}
