/*
 * On removal, stages a two-card draw for HarryDresden, then 4 effect damage to the value held in
 * KravosGhost. Neither step checks for a showdown.
 */
namespace MIMELIO.Card
{
    public class SummonHarrysGhost : TargetSpecial
    {

        public SummonHarrysGhost(int kravosGhost)
        {
            KravosGhost = kravosGhost;
        }

        public int KravosGhost
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(CharacterId.HarryDresden, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(KravosGhost, 4));
        }
    }
}
