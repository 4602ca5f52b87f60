/*
 * Target special with no behaviour of its own; all hooks stay empty.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class TextOnly : TargetSpecial {
        public TextOnly() {
        }
    }
}
