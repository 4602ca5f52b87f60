/*
 * Declares a target special with no members beyond an empty constructor.
 */
namespace MIMELIO.Card
{
    public class RollToUseTalent : TargetSpecial
    {
        public RollToUseTalent()
        {
        }
    }
}
