/*
 * Message carrying a list of Turn values, plus a player index defaulting to -1.
 */
using System.Collections.Generic;
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class CharactersSelected : IPayload
    {
        public List<Turn> Characters = new List<Turn>(3);
        
        public int playerIdx = -1;

        public CharactersSelected(List<Turn> characters)
        {
            // Replaces the capacity-3 list from the field initializer with a copy of the argument,
            // separate from the caller's list.
            this.Characters = new List<Turn>(characters);
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.CharactersSelected;
    }
}
