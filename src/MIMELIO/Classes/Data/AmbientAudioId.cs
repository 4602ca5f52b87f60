// Ambient tracks of AmbientAudioLibrary, one per book deck; shuffling picks (AmbientAudioId)Random.Range(0, 12).
namespace MIMELIO.Data {
    public enum AmbientAudioId {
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
        SideJobs = 11
    }
}
