using System;

namespace MIMELIO.Data
{
    /// <summary>
    /// Represents a foe action card variant that replaces another card.
    /// </summary>
    [Serializable]
    public class VariantActionCard
    {
        public int CardId;
        /// <summary>
        /// Id of the card that CardId replaces when this variant is used.
        /// </summary>
        public int ReplacesCard;
    }

    /// <summary>
    /// A set of variant action cards.
    /// </summary>
    [Serializable]
    public class VariantActionCardSet
    {
        public int Id;
        /// <summary>
        /// Products that the set depends on, in the same form as TargetCard.Products.
        /// </summary>
        public Product.Id[] Products;
        public VariantActionCard[] Cards;
    }
}
