/*
 * On removal, stages three states in order: one card draw for the active player and character, an
 * AssignCardDraw state for one card, and 3 effect damage to the value held in WhoSentTheNightmare.
 * There is no showdown check.
 */
namespace MIMELIO.Card
{
    public class ShakeDownMortimer : TargetSpecial
    {
        public ShakeDownMortimer(int whoSentTheNightmare)
        {
            WhoSentTheNightmare = whoSentTheNightmare;
        }

        public int WhoSentTheNightmare
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            Data.GameState gameState = s.GameState;

            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 1));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AssignCardDraw(1, false));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(WhoSentTheNightmare, 3));
        }
    }
}
