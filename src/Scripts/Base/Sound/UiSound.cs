// UI sounds of SoundLibrary; None (the unset value) marks a clip slot to skip.
namespace MIMELIO.Sound
{
    public enum UiSound
    {
        None = 0,
        Click,
        Hover,
        Pop
    }
}
