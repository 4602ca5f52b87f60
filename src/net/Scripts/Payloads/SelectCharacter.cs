/*
 * Message pairing a CharacterId with a slot number. Character starts as Undefined until the
 * constructor assigns it.
 */
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class SelectCharacter : IPayload
    {
        public CharacterId Character = CharacterId.Undefined;
        public int Slot;
        
        public int playerIdx = -1;

        public SelectCharacter(CharacterId character, int slot)
        {
            Character = character;
            Slot = slot;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.SelectCharacter;
    }
}
