/*
 * Server-to-client message carrying a Data.GameState. The parameterless constructor leaves
 * GameState unset, so it is filled in after construction.
 */
namespace MIMELIO.Net.Payload
{
    //server -> client
    [System.Serializable]
    public class JoinSuccess : IPayload
    {
        public Data.GameState GameState;
        
        public int playerIdx = -1;
        
        public JoinSuccess()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.JoinSuccess;
    }
}
