/*
 * Keeps a list of products with at most one entry per productId, replacing older entries on Add,
 * and looks products up by product id or store-specific id.
 */
using System.Collections.Generic;

namespace MIMELIO.Expansions
{
    public class ProductCollection
    {
        private List<Product> _productList = new List<Product>();

        public void Add(Product product)
        {
            // An existing product with the same productId is removed first, so re-adding moves the
            // entry to the end.
            var existing = WithId(product.definition.productId);
            if( existing != null )
            {
                _productList.Remove(existing);
            }

            _productList.Add(product);
        }

        public Product[] all { get { return _productList.ToArray(); } }

        /// <summary>
        /// Builds a new set on each call; Product has no hash override, so duplicates are judged by
        /// reference.
        /// </summary>
        public HashSet<Product> set { get { return new HashSet<Product>(_productList); } }

        /// <summary>
        /// Find returns null when no product matches.
        /// </summary>
        public Product WithId(string id) { return _productList.Find((prod) => { return prod.definition.productId == id; }); }

        public Product WithStoreSpecificId (string storeSpecificId)
        {
            return _productList.Find((prod) => { return prod.definition.storeSpecificId == storeSpecificId; });
        }
    }
}
