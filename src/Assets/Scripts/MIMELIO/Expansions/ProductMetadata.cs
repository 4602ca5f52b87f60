/*
 * Stores a product's localized price both as display text and as a decimal, together with its
 * title, description and ISO currency code, all set once by the constructor.
 */
namespace MIMELIO.Expansions
{
    public class ProductMetadata
    {
        /// <summary>
        /// The parameter order differs from the property order: the price string comes first and
        /// the decimal price last.
        /// </summary>
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal price)
        {
            this.isoCurrencyCode = currencyCode;
            this.localizedDescription = description;
            this.localizedPrice = price;
            this.localizedPriceString = priceString;
            this.localizedTitle = title;
        }

        public string isoCurrencyCode { get; private set; }
        public string localizedDescription { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
    }
}
