/*
 * Server-to-client message with an error string, empty rather than null by default, and a player
 * index defaulting to -1.
 */
namespace MIMELIO.Net.Payload
{
    //server -> client
    [System.Serializable]
    public class JoinFailed : IPayload
    {
        public string Error = string.Empty;
        
        public int playerIdx = -1;
        
        public JoinFailed()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.JoinFailed;
    }
}
