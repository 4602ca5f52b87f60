/*
 * Message carrying a target card id and a showdown option number, both set by the constructor. The
 * player index starts at -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class ShowdownRoll : IPayload
    {
        public int TargetCardId;
        public int ShowdownOption;
        
        public int playerIdx = -1;
        
        public ShowdownRoll(int targetCardId, int showdownOption)
        {
            TargetCardId = targetCardId;
            ShowdownOption = showdownOption;
        }

        public MessageId MessageId => MessageId.ShowdownRoll;
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
    }
}
