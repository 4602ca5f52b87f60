// Which value of an action card carries its special (star) mark; None is negative, as ActionCardView tests (int)slot >= 0.
namespace MIMELIO {
    public enum SpecialSlot {
        None = -1,
        Fate = 0,
        Damage = 1,
        Range = 2
    }
}
