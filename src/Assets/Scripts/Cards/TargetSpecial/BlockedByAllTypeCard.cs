/*
 * Target special that stores a single target card type, fixed at construction.
 */
namespace MIMELIO.Card
{
    public class BlockedByAllTypeCard : TargetSpecial
    {
        public BlockedByAllTypeCard(TargetType cardType)
        {
            TargetCardType = cardType;
        }

        public TargetType TargetCardType { get; private set; }
    }
}
