/*
 * Message carrying one Turn value. Its player index defaults to -1 and is stored in the public
 * playerIdx field behind PlayerIdx.
 */
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class FirstTurn : IPayload
    {
        public Turn Turn;
        
        public int playerIdx = -1;
        
        public FirstTurn(Turn turn)
        {
            Turn = turn;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.FirstTurn;
    }
}
