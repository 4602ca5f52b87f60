/*
 * Holds one public, mutable action type set by the constructor.
 */
namespace MIMELIO.Card
{
    public class NoDiscard : TargetSpecial
    {
        public ActionType CardType;

        public NoDiscard(ActionType cardType)
        {
            CardType = cardType;
        }
    }
}
