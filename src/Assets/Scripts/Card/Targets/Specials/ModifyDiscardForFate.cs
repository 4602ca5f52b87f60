/*
 * Holds a single fate adjustment, set once by the constructor, with no behaviour of its own.
 */
namespace MIMELIO.Card
{
    public class ModifyDiscardForFate : TargetSpecial
    {
        public ModifyDiscardForFate(int fateAdjustment)
        {
            FateAdjustment = fateAdjustment;
        }

        public int FateAdjustment
        {
            get; private set;
        }
    }
}
