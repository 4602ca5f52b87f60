/*
 * Message whose only data is a player index, defaulting to -1 and read and written through
 * PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    public class MollyTalentRequested : IPayload
    {
        public int playerIdx = -1;

        public MollyTalentRequested()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.MollyTalentRequested;
    }
}
