// Kind of store product for the expansions' product tables.
namespace MIMELIO.Expansions
{
    public enum ProductType
    {
        Consumable
    }
}
