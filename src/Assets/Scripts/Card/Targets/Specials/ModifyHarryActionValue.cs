/*
 * Holds one readonly value adjustment fixed at construction, with no behaviour of its own.
 */
namespace MIMELIO.Card
{
    public class ModifyHarryActionValue : TargetSpecial
    {
        public readonly int ValueAdjustment;

        public ModifyHarryActionValue(int valueAdjustment)
        {
            ValueAdjustment = valueAdjustment;
        }
    }
}
