/*
 * Holds a store-specific id, localized metadata, receipt, transaction id and product type, with
 * three constructors that fill in defaults for the values they are not given.
 */
namespace MIMELIO.Expansions
{
    public class ProductDescription
    {
        /// <summary>
        /// Keeps the given receipt and defaults the type to Consumable.
        /// </summary>
        public ProductDescription(string id, ProductMetadata metadata, string receipt, string transactionId)
        {
            this.storeSpecificId = id;
            this.metadata = metadata;
            this.receipt = receipt;
            this.transactionId = string.Empty;
            this.type = ProductType.Consumable;
        }

        /// <summary>
        /// Metadata-only form: receipt and transaction id become empty strings, not null, and the
        /// type is Consumable.
        /// </summary>
        public ProductDescription(string id, ProductMetadata metadata)
        {
            this.storeSpecificId = id;
            this.metadata = metadata;
            this.receipt = string.Empty;
            this.transactionId = string.Empty;
            this.type = ProductType.Consumable;
        }

        /// <summary>
        /// Full form: every value is taken as given, including nulls.
        /// </summary>
        public ProductDescription(string id, ProductMetadata metadata, string receipt, string transactionId, ProductType type)
        {
            this.storeSpecificId = id;
            this.metadata = metadata;
            this.receipt = receipt;
            this.transactionId = transactionId;
            this.type = type;
        }

        public ProductMetadata metadata { get; private set; }
        public string receipt { get; private set; }
        public string storeSpecificId { get; private set; }
        public string transactionId { get; private set; }
        public ProductType type { get; private set; }
    }
}
