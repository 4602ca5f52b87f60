// Where Table.ShowPromptButton places the prompt button.
namespace MIMELIO.UI
{
    /// <summary>
    /// Each value picks its own button, and the button is activated by ShowPromptButton.
    /// HidePromptButton hides all three at once.
    /// </summary>
    public enum PromptButtonPosition
    {
        Top,
        Middle,
        Bottom
    }
}
