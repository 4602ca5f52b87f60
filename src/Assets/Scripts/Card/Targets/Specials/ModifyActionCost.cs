/*
 * Holds an action type and a fate adjustment, both fixed at construction behind private setters,
 * with no removal behaviour.
 */
namespace MIMELIO.Card
{
    public class ModifyActionCost : TargetSpecial
    {
        public ModifyActionCost(ActionType type, int fateAdjustment)
        {
            ActionType = type;
            FateAdjustment = fateAdjustment;
        }

        public ActionType ActionType
        {
            get;
            private set;
        }

        public int FateAdjustment
        {
            get;
            private set;
        }
    }
}
