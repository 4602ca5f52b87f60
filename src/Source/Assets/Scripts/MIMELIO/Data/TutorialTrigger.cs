// What ends a tutorial step; TutorialManager.Trigger compares it with the current step's trigger.
namespace MIMELIO
{
    public enum TutorialTrigger
    {
        None,
        Click,
        Select,
        Deselect,
        Zoom,
        Unzoom,
        ElapsedTime,
        TurnChange,
        Showdown
    }
}
