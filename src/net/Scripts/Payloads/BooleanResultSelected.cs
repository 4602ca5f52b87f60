/*
 * Message carrying one boolean result. The player index defaults to -1 and is read and written
 * through PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class BooleanResultSelected : IPayload
    {
        public bool Result;
        
        public int playerIdx = -1;

        public BooleanResultSelected(bool result)
        {
            this.Result = result;
        }
        
        public int PlayerIdx
        {
            get => this.playerIdx;
            set => this.playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.BooleanResultSelected;
    }
}
