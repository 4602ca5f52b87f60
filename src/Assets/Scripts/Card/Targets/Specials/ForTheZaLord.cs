/*
 * On removal, stages a type damage change of 1 for Foe targets with the all flag set.
 */
namespace MIMELIO.Card
{
    public class ForTheZaLord : TargetSpecial
    {
        public ForTheZaLord()
        {
        }

        public override void OnRemove()
        {
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ChangeTypeDamageAfterVictory(TargetType.Foe, 1, true));
        }
    }
}
