// What locking or re-rolling an action card left: Good, no target in reach, or more fate owed than available.
namespace MIMELIO.Gameplay
{
    public enum CardRollOutcome
    {
        Good,
        NoTargets,
        FateDebt
    }
}
