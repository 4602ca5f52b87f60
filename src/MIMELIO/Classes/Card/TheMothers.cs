/*
 * When removed, moves an Obstacle card by 3 if any exists. Otherwise it shows a message to a local
 * active player. It then always stages two card draws for the active character.
 */
namespace MIMELIO.Card {
    public class TheMothers : TargetSpecial {
        public TheMothers() {
        }

        public override void OnRemove() {
            Session session = Session.Instance;
            Data.GameState gameState = session.GameState;
            if (gameState.NumberOfCardsOfType(TargetType.Obstacle, false) > 0) {
                MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.MoveTypeCard(TargetType.Obstacle, 3));
            }
            else {
                // The no-obstacle message is shown only on the active player's own device; remote
                // players see nothing.
                if (session.ActivePlayerIsLocal) {
                    MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.ShowSimpleMessage(true, "Play-Move-Card-No-Obstacle"));
                }
            }
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 2));
        }
    }
}
