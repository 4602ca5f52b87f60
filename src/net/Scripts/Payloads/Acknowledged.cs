/*
 * Message carrying a serial number given at construction. Its player index stays -1 until
 * PlayerIdx assigns it.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class Acknowledged : IPayload
    {
        public int Serial;
        
        public int playerIdx = -1;

        public Acknowledged(int serial)
        {
            this.Serial = serial;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.Acknowledged;
    }
}
