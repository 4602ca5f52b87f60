/*
 * On removal, stages a DrawFromDiscardToHand for HarryDresden, then a MoveCard state for the
 * stored HarryCaptured value with 3 and false. HarryCaptured here is an int property, not the
 * class of that name.
 */
using MIMELIO.Data;
using MIMELIO.Flow;
using PlayState = MIMELIO.Flow.PlayState;
using MIMELIO.Gameplay;

namespace MIMELIO.Card
{
    public class ShirosSacrifice : TargetSpecial
    {
        public ShirosSacrifice(int harryCaptured)
        {
            HarryCaptured = harryCaptured;
        }

        public int HarryCaptured
        {
            get;
            private set;
        }

        public override void OnRemove()
        {
            PlaySequencer.Instance.StageState(new PlayState.DrawFromDiscardToHand(CharacterId.HarryDresden));
            PlaySequencer.Instance.StageState(new PlayState.MoveCard(HarryCaptured, 3, false));
        }
    }
}
