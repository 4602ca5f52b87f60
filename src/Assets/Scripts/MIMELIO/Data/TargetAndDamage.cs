using System;

namespace MIMELIO.Data
{
    /// <summary>
    /// Used to serialize targets of effects
    /// </summary>
    [Serializable]
    public class TargetAndDamage
    {
        /// <summary>
        /// Id of the card the effect is applied to, paired with the damage it takes.
        /// </summary>
        public int CardId;
        public int Damage;
    }
}
