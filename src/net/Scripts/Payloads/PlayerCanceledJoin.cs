/*
 * Message carrying only a player index, which defaults to -1 and is set through PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PlayerCanceledJoin : IPayload
    {
        public int playerIdx = -1;
        
        public PlayerCanceledJoin()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayerCanceledJoin;
    }
}
