/*
 * Declares a target special with no members beyond an empty constructor.
 */
namespace MIMELIO.Card
{
    public class TheWordOfKemmler : TargetSpecial
    {
        public TheWordOfKemmler()
        {
        }
    }
}
