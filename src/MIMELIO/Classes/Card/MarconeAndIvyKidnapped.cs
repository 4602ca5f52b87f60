/*
 * Reacts to attacks on this target by staging a change to Foe damage after victory.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class MarconeAndIvyKidnapped : TargetSpecial {
        public MarconeAndIvyKidnapped() {
        }

        public override void OnAttack(int damage) {
            // Zero or negative damage triggers nothing; any positive hit stages the change once.
            if (damage > 0) {
                Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ChangeTypeDamageAfterVictory(TargetType.Foe, 1, false));
            }
        }
    }
}
