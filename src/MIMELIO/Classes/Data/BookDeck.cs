/*
 * Data for one book: id, enabled flag, string key, asset bundle, products, showdowns and its
 * target cards.
 */
using UnityEngine;

using UnityEngine.Serialization;

namespace MIMELIO.Data {
    public class BookDeck {
        public BookId Id;
        public bool Enabled = false;
        public string StringKey;
        public string AssetBundle;
        public Product.Id[] Products;
        public Showdown[] Showdowns;
        public TargetCard[] Cards;
    }
}
