/*
 * Record of a store product: its spec, localized metadata, whether it can be bought, and an
 * optional receipt and transaction id, set through the constructor or SetPurchased and read-only
 * from outside.
 */
namespace MIMELIO.Expansions
{
    public class Product
    {
        public Product(ProductSpec definition, ProductMetadata metadata, bool availableToPurchase, string receipt = null, string transactionId = null)
        {
            this.availableToPurchase = availableToPurchase;
            this.definition = definition;
            this.metadata = metadata;
            this.receipt = receipt;
            // hasReceipt is fixed here from the constructor's receipt; null or empty gives false.
            this.hasReceipt = !string.IsNullOrEmpty(receipt);
            this.transactionId = transactionId;
        }

        /// <summary>
        /// Compares by definition.productId only, and other must not be null. This overload does
        /// not override object.Equals, so hash-based collections still compare Products by
        /// reference.
        /// </summary>
        public bool Equals(Product other)
        {
            return this.definition.productId == other.definition.productId;
        }

        public void SetPurchased(string receipt, string transactionId)
        {
            this.receipt = receipt;
            this.transactionId = transactionId;
        }

        public bool availableToPurchase { get; private set; }
        public ProductSpec definition { get; private set; }
        public bool hasReceipt { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; private set; }
        public string transactionId { get; private set; }
    }
}
