/*
 * When removed, stages two card draws for HarryDresden and then 4 effect damage to the target at
 * index Naagloshii.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class SanctumInvocation : TargetSpecial {
        public SanctumInvocation(int naagloshii) {
            this.Naagloshii = naagloshii;
        }

        public int Naagloshii { private get; set; }

        public override void OnRemove() {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(CharacterId.HarryDresden, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(this.Naagloshii, 4));
        }
    }
}
