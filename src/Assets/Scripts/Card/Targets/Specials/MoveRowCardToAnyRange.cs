/*
 * On removal, stages one MoveTypeCard state per requested card, each with TargetType.Any and 6. A
 * count of zero or less stages nothing.
 */
namespace MIMELIO.Card
{
    public class MoveRowCardToAnyRange : TargetSpecial
    {
        private readonly int _numCards;

        public MoveRowCardToAnyRange(int numCards)
        {
            _numCards = numCards;
        }

        public override void OnRemove()
        {
            for(int i = 0; i < _numCards; i++)
                Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.MoveTypeCard(TargetType.Any, 6));
        }
    }
}
