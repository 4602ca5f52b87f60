// A face of a fate die; its value is the die's value in a roll (GameState.ModifyDiceRoll compares and replaces rolled ints with it).
namespace MIMELIO
{
    public enum DieSide
    {
        Minus = -1,
        Blank = 0,
        Plus = 1
    }
}
