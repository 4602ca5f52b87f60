/*
 * Message carrying a DiceRollType and a list of rolled integers, plus a player index defaulting to
 * -1.
 */
using System.Collections.Generic;

namespace MIMELIO.Net.Payload
{
    public class MollyTalentFired : IPayload
    {
        /// <summary>
        /// Thanks to these defaults, a freshly built message has RollType All and an empty,
        /// non-null Roll list.
        /// </summary>
        public DiceRollType RollType = DiceRollType.All;
        
        public List<int> Roll = new List<int>();
        
        public int playerIdx = -1;

        public MollyTalentFired()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.MollyTalentFired;
    }
}
