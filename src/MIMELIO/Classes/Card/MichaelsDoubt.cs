/*
 * Target special with no behaviour of its own; every hook keeps the empty default.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class MichaelsDoubt : TargetSpecial {
        public MichaelsDoubt() {
        }
    }
}
