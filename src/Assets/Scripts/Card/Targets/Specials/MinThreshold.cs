/*
 * Holds an action type and a minimum value set at construction. The class itself reads neither and
 * overrides nothing.
 */
namespace MIMELIO.Card
{
    public class MinThreshold : TargetSpecial
    {
        public MinThreshold(ActionType action, int minimumValue)
        {
            Action = action;
            MinimumValue = minimumValue;
        }

        public int MinimumValue
        {
            get;
            private set;
        }

        public ActionType Action
        {
            get;
            private set;
        }
    }
}
