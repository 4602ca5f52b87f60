/*
 * Message carrying a Data.GameState that the parameterless constructor leaves unset, plus a player
 * index starting at -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class SpectatorJoinSuccess : IPayload
    {
        public Data.GameState GameState;
        
        public int playerIdx = -1;
        public SpectatorJoinSuccess()
        {
            
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.SpectatorJoinSuccess;
    }
}
