// Where a tutorial message shows; each value indexes TutorialManager's message positions, 0 for steps that set none.
namespace MIMELIO.Data
{
    public enum TutorialMessagePos
    {
        Default = 0,
        Bottom = 1,
        Right = 2
    }
}
