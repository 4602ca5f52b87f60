// The achievements, numbered in the order of StaticData.Achievements.
namespace MIMELIO.Data {
    /// <summary>
    /// The 24 values run from 0 to 23 with no gaps, so a new achievement takes 24, and renumbering
    /// an existing one changes which entry of StaticData.Achievements it names.
    /// </summary>
    public enum AchievementId {
        BeginnersMind = 0,
        PulitzerPrize = 1,
        JoinThePack = 2,
        ItsAMiracle = 3,
        OneHonestCop = 4,
        JustTheTwoOfUs = 5,
        YouDontKnowTheThingsIHaveSeen = 6,
        SmilesOfASummerKnight = 7,
        WeShallOvercome = 8,
        ToTheDeath = 9,
        TheGangIsAllHere = 10,
        WellThatWasRandom = 11,
        IWantToBeAlone = 12,
        BloodIsThickerThanWater = 13,
        YouveHadEveryAdvantageInLife = 14,
        Overachiever = 15,
        HowFetching = 16,
        MutualRespect = 17,
        PsychicLink = 18,
        CrossedSwords = 19,
        TheSorcerersApprentice = 20,
        NewFallLineup = 21,
        TheOnlyWayToBeSure = 22,
        YouAreReadyForWhatsToCome = 23
    }
}
