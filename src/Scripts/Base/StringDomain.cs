// String table domains; each value indexes LocalizationManager's string tables (StringDomainCount = 3).
namespace MIMELIO
{
    public enum StringDomain
    {
        UI = 0,
        CharDeck = 1,
        BookDeck = 2
    }
}
