/*
 * When removed, removes the Naagloshii target as well if it is in play and has taken at least 10
 * damage. Its damage display is reset to zero first.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class ListensToWindAttacks : TargetSpecial {
        public ListensToWindAttacks(int naagloshii) {
            this.Naagloshii = naagloshii;
        }

        /// <summary>
        /// Index into BookDeck.Cards for the Naagloshii card, given at construction; it is readable
        /// only inside this class.
        /// </summary>
        public int Naagloshii { private get; set; }

        public override void OnRemove() {
            MIMELIO.Data.GameState gameState = MIMELIO.Session.Instance.GameState;

            MIMELIO.Data.TargetCard naagloshiiCard = gameState.BookDeck.Cards[this.Naagloshii];
            MIMELIO.Data.TargetState naagloshiiState = gameState.FindTargetState(this.Naagloshii);
            // No state means the card is not in play; damage 9 leaves it alone, while 10 or more
            // removes it.
            if (naagloshiiState != null && naagloshiiState.Damage >= 10) {
                MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.ChangeTargetDamage(naagloshiiCard, 0, false));
                MIMELIO.Gameplay.PlayerActionHelper.RemoveTarget(naagloshiiCard);
            }
        }
    }
}
