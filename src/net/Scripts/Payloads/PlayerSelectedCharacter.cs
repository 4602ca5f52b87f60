/*
 * Server-to-client message saying which CharacterId a player put in which slot.
 */
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    //server -> client
    [System.Serializable]
    public class PlayerSelectedCharacter : IPayload
    {
        public CharacterId Character = CharacterId.Undefined;
        public int Slot;
        
        public int playerIdx = -1;

        public PlayerSelectedCharacter(CharacterId character, int slot, int playerIdx)
        {
            Character = character;
            Slot = slot;
            // The parameter playerIdx hides the field of the same name, so the value reaches the
            // field through the PlayerIdx property.
            PlayerIdx = playerIdx;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayerSelectedCharacter;
    }
}
