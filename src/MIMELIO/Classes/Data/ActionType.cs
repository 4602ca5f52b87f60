// The type of an action card (0 to 3 index per-type arrays and name table-talk keys), then the combinations a target special may name.
namespace MIMELIO {
    public enum ActionType {
        Attack = 0,
        Investigate = 1,
        Overcome = 2,
        TakeAdvantage = 3,
        AttackOrInvestigate = 4,
        OvercomeOrTakeAdvantage = 5,
        Any = 6
    }
}
