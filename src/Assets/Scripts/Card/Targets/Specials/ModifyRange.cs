/*
 * Holds an action type, a minimum range and a range adjustment, all fixed at construction behind
 * private setters. The class itself reads none of them and adds no removal behaviour.
 */
namespace MIMELIO.Card
{
    public class ModifyRange : TargetSpecial
    {
        public ModifyRange(ActionType actionType, int minRange, int rangeAdjustment)
        {
            ActionType = actionType;
            MinRange = minRange;
            RangeAdjustment = rangeAdjustment;
        }

        public ActionType ActionType
        {
            get;
            private set;
        }

        public int MinRange
        {
            get;
            private set;
        }

        public int RangeAdjustment
        {
            get;
            private set;
        }

    }
}
