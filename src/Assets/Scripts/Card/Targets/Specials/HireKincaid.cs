/*
 * On removal, stages a DrawFromDiscardToHand for the active character, resolved from the active
 * player and character indexes. It then stages 3 effect damage to the value held in Mavra.
 */
namespace MIMELIO.Card
{
    public class HireKincaid : TargetSpecial
    {
        public HireKincaid(int mavra)
        {
            Mavra = mavra;
        }

        public int Mavra
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Session s = Session.Instance;
            CharacterId characterId = s.GameState.GetCharacterId(s.GameState.ActivePlayerIdx, s.GameState.ActiveCharacterIdx);

            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawFromDiscardToHand(characterId));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Mavra, 3));
        }
    }
}
