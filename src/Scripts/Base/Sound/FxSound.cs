// Game effect sounds of SoundLibrary; None (the unset value) means no override sound and an unused clip slot.
namespace MIMELIO.Sound
{
    public enum FxSound
    {
        None = 0,
        Invalid,
        SelectCard,
        DeselectCard,
        DrawCard,
        DiscardCard,
        MoveCard,
        RollDice,
        GainFate,
        SpendFate,
        AddClue,
        AddHit,
        DefeatFoe,
        SolveCase,
        TakeAdvantage,
        OvercomeObstacle,
        UseTalent,
        UseStunt,
        WarnShowdown
    }
}
