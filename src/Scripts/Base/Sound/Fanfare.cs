// Fanfares of SoundLibrary; None (the unset value) marks a clip slot to skip.
namespace MIMELIO.Sound
{
    public enum Fanfare
    {
        None = 0,
        Showdown,
        Defeat
    }
}
