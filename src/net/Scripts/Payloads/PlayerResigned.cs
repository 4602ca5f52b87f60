/*
 * Server-to-client message whose only data is a player index, defaulting to -1.
 */
namespace MIMELIO.Net.Payload
{
    //server -> client
    [System.Serializable]
    public class PlayerResigned : IPayload
    {
        public int playerIdx = -1;
        
        public PlayerResigned()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }

        public MessageId MessageId => MessageId.PlayerResigned;
    }
}
