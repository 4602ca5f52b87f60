/*
 * Message with no data except a player index, defaulting to -1; MessageId marks it as
 * CancelReadyToStart.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class CancelReadyToStart : IPayload
    {
        public int playerIdx = -1;
        
        public CancelReadyToStart()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.CancelReadyToStart;
    }
}
