// A book deck; ids index StaticData.BookDecks (11 to 16 are empty slots there), Undefined is no book chosen.
namespace MIMELIO
{
    public enum BookId
    {
        Undefined = -1,
        StormFront = 0,
        FoolMoon = 1,
        GravePeril = 2,
        SummerKnight = 3,
        DeathMasks = 4,
        BloodRites = 5,
        DeadBeat = 6,
        ProvenGuilty = 7,
        WhiteNight = 8,
        SmallFavor = 9,
        TurnCoat = 10,
        SideJobs = 17
    }
}
