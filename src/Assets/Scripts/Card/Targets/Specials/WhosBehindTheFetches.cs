/*
 * On removal, stages 2 effect damage to each of three stored values, in the order Scarecrow,
 * Reaper, Hammerhands. The values come from the constructor and can be replaced through public
 * setters, but only this class can read them.
 */
namespace MIMELIO.Card
{
    public class WhosBehindTheFetches : TargetSpecial
    {

        public WhosBehindTheFetches(int scarecrow, int reaper, int hammerhands)
        {
            Scarecrow = scarecrow;
            Reaper = reaper;
            Hammerhands = hammerhands;
        }

        public int Scarecrow
        {
            private get;
            set;
        }

        public int Reaper
        {
            private get;
            set;
        }

        public int Hammerhands
        {
            private get;
            set;
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Scarecrow, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Reaper, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(Hammerhands, 2));
        }
    }
}
