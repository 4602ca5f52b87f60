/*
 * Server-to-client message carrying a player's character, slot and list of variant numbers.
 */
using System.Collections.Generic;

namespace MIMELIO.Net.Payload
{
    //server -> client
    [System.Serializable]
    public class PlayerSelectedCharacterVariants : IPayload
    {
        public CharacterId Character = CharacterId.Undefined;
        public int Slot;
        public List<int> Variants;
        
        public int playerIdx = -1;

        public PlayerSelectedCharacterVariants(CharacterId character, int slot, List<int> variants, int playerIdx)
        {
            Character = character;
            Slot = slot;
            // Stores the caller's list itself, not a copy, so changes to that list before
            // serialization appear in the message.
            Variants = variants;
            // The parameter hides the field, so the assignment goes through the PlayerIdx
            // property.
            PlayerIdx = playerIdx;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayerSelectedCharacterVariants;
    }
}
