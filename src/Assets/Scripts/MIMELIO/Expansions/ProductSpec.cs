/*
 * Describes a product by its general id and store-specific id, whether it is enabled, and its
 * product type, all fixed at construction.
 */
namespace MIMELIO.Expansions
{
    public class ProductSpec
    {
        public ProductSpec(string productId, string storeSpecificId, bool enabled, ProductType productType)
        {
            this.productId = productId;
            this.storeSpecificId = storeSpecificId;
            this.enabled = enabled;
            this.type = productType;
        }
        public bool enabled { get; private set; }
        public string productId { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }
}
