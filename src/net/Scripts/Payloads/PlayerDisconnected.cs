/*
 * Message carrying a name string, left null by the constructor, and a player index defaulting to
 * -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PlayerDisconnected : IPayload
    {
        public string Name;

        public int playerIdx = -1;

        public PlayerDisconnected()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayerDisconnected;
    }
}
