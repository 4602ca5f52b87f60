using System;
using MIMELIO.Data;

namespace MIMELIO.Data
{
    /// <summary>
    /// TargetStates are serialized. TargetCards are immutable.
    /// </summary>
    [Serializable]
    public class TargetState
    {
        public int Damage;
        public bool Inactive;
        public bool RolledShowdown;

        // index into the list of targets
        public int CardId = -999;

        public TargetState(int cardIndex)
        {
            // A constructed state always starts active with zero damage and no showdown roll.
            this.CardId = cardIndex;
            this.Inactive = false;
        }
    }
}
