/*
 * Message pairing a serial number with an ErrorCode, both set by the constructor. The player index
 * starts at -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class Error : IPayload
    {
        public int Serial;
        public ErrorCode ErrorCode;

        public int playerIdx = -1;
        
        public Error(int serial, ErrorCode errorCode)
        {
            this.Serial = serial;
            this.ErrorCode = errorCode;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.Error;
    }
}
