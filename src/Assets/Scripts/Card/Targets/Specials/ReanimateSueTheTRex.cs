/*
 * On removal, stages a two-card draw for the active player and character, then 2 effect damage to
 * the value held in Kumori. Kumori's getter is private to this class.
 */
namespace MIMELIO.Card
{
    public class ReanimateSueTheTRex : TargetSpecial
    {
        public ReanimateSueTheTRex(int kumori)
        {
            Kumori = kumori;
        }

        public int Kumori
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            Data.GameState gameState = s.GameState;

            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Kumori, 2));
        }
    }
}
