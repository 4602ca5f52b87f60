/*
 * Message whose only data is a player index, defaulting to -1 and exposed through PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    public class MichaelTalentFired : IPayload
    {
        public int playerIdx = -1;

        public MichaelTalentFired()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.MichaelTalentFired;
    }
}
