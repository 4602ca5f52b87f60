/*
 * Message with no data except a player index, defaulting to -1 and exposed through PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{ 
    [System.Serializable]
    public class ReadyToStart : IPayload
    {
        public int playerIdx = -1;
        
        public ReadyToStart()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.ReadyToStart;
    }
}
