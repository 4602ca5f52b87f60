/*
 * When removed, stages a fate gain that scales with the number of cases already solved.
 */
namespace MIMELIO.Card {
    public class MadrigalRaith : TargetSpecial {
        public MadrigalRaith() {
        }

        public override void OnRemove() {
            Session session = Session.Instance;
            MIMELIO.Data.GameState gameState = session.GameState;
            // Two fate per solved case: three solved cases give 6.
            int amountOfFate = gameState.CasesSolved.Count * 2;
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(amountOfFate, false));
        }
    }
}
