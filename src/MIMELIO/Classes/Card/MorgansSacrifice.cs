/*
 * When removed, also removes the Wizard Peabody target if it is in play and still active. Its
 * damage display is reset to zero before removal.
 */
using UnityEngine;

namespace MIMELIO.Card {
    public class MorgansSacrifice : TargetSpecial {
        public MorgansSacrifice(int wizardPeabody) {
            this.WizardPeabody = wizardPeabody;
        }

        /// <summary>
        /// Index into BookDeck.Cards for the Wizard Peabody card, set by the constructor.
        /// </summary>
        public int WizardPeabody { private get; set; }

        public override void OnRemove() {
            MIMELIO.Data.GameState gameState = MIMELIO.Session.Instance.GameState;

            MIMELIO.Data.TargetCard wizardPeabodyCard = gameState.BookDeck.Cards[this.WizardPeabody];
            MIMELIO.Data.TargetState wizardPeabodyState = gameState.FindTargetState(this.WizardPeabody);
            // Unlike a damage threshold check, this removes the card whatever its current damage,
            // as long as it is not inactive.
            if (wizardPeabodyState != null && !wizardPeabodyState.Inactive) {
                MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.ChangeTargetDamage(wizardPeabodyCard, 0, false));
                MIMELIO.Gameplay.PlayerActionHelper.RemoveTarget(wizardPeabodyCard);
            }
        }
    }
}
