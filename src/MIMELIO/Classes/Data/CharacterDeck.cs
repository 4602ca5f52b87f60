/*
 * Static data for a character deck: identity, products, gender, number, talent, stunt, action
 * cards and variant sets.
 */
using UnityEngine;

using UnityEngine.Serialization;

namespace MIMELIO.Data {
    public class CharacterDeck {
        public CharacterId Id;
        public bool Enabled;
        public string StringKey;
        public string AssetBundle;
        public Product.Id[] Products;
        public Gender Gender;
        public int Number;
        public Card.Talent Talent;
        public Card.Stunt Stunt;
        public ActionCard[] Cards;
        /// <summary>
        /// Indexed by the values in Character.SelectedVariants when FillDrawPile builds a draw
        /// pile.
        /// </summary>
        public VariantActionCardSet[] Variants;

        // This is non-serialized data filled in by using UI
        public Sprite Portrait;
    }
}
