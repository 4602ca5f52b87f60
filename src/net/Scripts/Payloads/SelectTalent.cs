/*
 * Message carrying one CharacterId, which the parameterless constructor leaves at its default, and
 * a player index starting at -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class SelectTalent : IPayload
    {
        public CharacterId CharacterId;
        
        public int playerIdx = -1;
        
        public SelectTalent()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.SelectTalent;
    }
}
