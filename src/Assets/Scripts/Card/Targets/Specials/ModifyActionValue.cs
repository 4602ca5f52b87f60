/*
 * Holds an action type and a value adjustment, both fixed at construction behind private setters,
 * with no removal behaviour of its own.
 */
namespace MIMELIO.Card
{
    public class ModifyActionValue : TargetSpecial
    {
        public ModifyActionValue(ActionType type, int valueAdjustment)
        {
            ActionType = type;
            ValueAdjustment = valueAdjustment;
        }

        public ActionType ActionType
        {
            get;
            private set;
        }

        public int ValueAdjustment
        {
            get;
            private set;
        }
    }
}
