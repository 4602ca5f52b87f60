/*
 * Target special with no behaviour of its own; hooks stay empty.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class WizardPeabody : TargetSpecial {
        public WizardPeabody() {
        }
    }
}
