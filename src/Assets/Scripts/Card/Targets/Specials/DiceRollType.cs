// Which roll of an action card dice belong to (None: no action roll, e.g. a showdown roll; All: any roll).
namespace MIMELIO
{
    public enum DiceRollType
    {
        None = 0,
        Fate = 1,
        Damage = 2,
        Range = 3,
        Targets = 4,
        All = 5
    }
}
