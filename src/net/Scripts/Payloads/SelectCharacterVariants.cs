/*
 * Message pairing a character and slot with a list of variant numbers.
 */
using System.Collections.Generic;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class SelectCharacterVariants : IPayload
    {
        public CharacterId Character = CharacterId.Undefined;
        public int Slot;
        public List<int> Variants;
        
        public int playerIdx = -1;

        public SelectCharacterVariants(CharacterId character, int slot, List<int> variants)
        {
            Character = character;
            Slot = slot;
            // The caller's list is kept by reference, not copied, so later edits to it show up in
            // this message.
            Variants = variants;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.SelectCharacterVariants;
    }
}
