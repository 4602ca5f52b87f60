// A row of target cards on the table; GameState keeps Upper in TargetRow0 and Lower in TargetRow1 and casts row indices to it.
namespace MIMELIO
{
    /// <summary>
    /// Values double as row indices 0 and 1; Undefined is -1, so it can never match a real row.
    /// </summary>
    public enum TargetRow
    {
        Undefined = -1,
        Upper = 0,
        Lower = 1
    }
}
