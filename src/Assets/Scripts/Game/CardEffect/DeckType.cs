// The kind of deck a card comes from; CardBrowser indexes AppManager.CardBackPrefabs with it.
namespace MIMELIO
{
    public enum DeckType
    {
        Character = 0,
        Book = 1
    }
}
