/*
 * Message carrying a name, null until assigned, and a player index defaulting to -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class SpectatorJoinedGame : IPayload
    {
        public string Name;
        
        public int playerIdx = -1;

        public SpectatorJoinedGame()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.SpectatorJoinedGame;
    }
}
