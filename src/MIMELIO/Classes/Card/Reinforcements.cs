/*
 * When removed, enqueues an assignment of three card draws. It then stages 2 effect damage to each
 * of two book-deck targets, given by index at construction.
 */
namespace MIMELIO.Card {
    public class Reinforcements : TargetSpecial {
        public Reinforcements(int vittorioMalvora, int ghouls) {
            this.VittorioMalvora = vittorioMalvora;
            this.Ghouls = ghouls;
        }

        public int VittorioMalvora { private get; set; }
        public int Ghouls { private get; set; }

        public override void OnRemove() {
            // Uses EnqueueState, while both damage effects below use StageState.
            MIMELIO.Flow.PlaySequencer.Instance.EnqueueState(new MIMELIO.Flow.PlayState.AssignCardDraw(3, false));
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(this.VittorioMalvora, 2));
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(this.Ghouls, 2));
        }
    }
}
