/*
 * Message whose only data is a player index, defaulting to -1 and read and written through
 * PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PollEnterShowdown : IPayload
    {
        public int playerIdx = -1;

        public PollEnterShowdown()
        {
            
        }

        public MessageId MessageId => MessageId.PollEnterShowdown;
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
    }
}
