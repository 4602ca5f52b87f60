// A character deck; real ids index StaticData.CharacterDecks (and per-character arrays), the others are no character.
namespace MIMELIO
{
    public enum CharacterId
    {
        Undefined = -1,
        HarryDresden = 0,
        KarrinMurphy = 1,
        MichaelCarpenter = 2,
        SusanRodriguez = 3,
        BillyAndGeorgia = 4,
        ThomasRaith = 5,
        WaldoButters = 6,
        Sanya = 7,
        MollyCarpenter = 8,
        CarlosRamirez = 9,
        AnastasiaLuccio = 10,
        Mouse = 11,
        Ra = 12,
        Random = 13,
        Harry = HarryDresden,
        Unset = Undefined,
        None = Undefined
    }
}
