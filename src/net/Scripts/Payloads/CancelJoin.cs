/*
 * Client-to-server message with no data except a player index, which stays -1 until PlayerIdx sets
 * it.
 */
namespace MIMELIO.Net.Payload
{
    //client -> server
    [System.Serializable]
    public class CancelJoin : IPayload
    {
        public int playerIdx = -1;
        
        public CancelJoin()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.CancelJoin;
    }
}
