/*
 * Message carrying one CharacterId and a player index defaulting to -1, tagged with MessageId
 * Passed.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class Passed : IPayload
    {
        public CharacterId CharacterId;
        
        public int playerIdx = -1;

        public Passed(CharacterId characterId)
        {
            this.CharacterId = characterId;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.Passed;
    }
}
