/*
 * Message carrying the index of a chosen option, plus a player index that defaults to -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class OptionSelected : IPayload
    {
        public int SelectedOptionIdx;
        
        public int playerIdx = -1;

        public OptionSelected(int selectedOptionIdx)
        {
            this.SelectedOptionIdx = selectedOptionIdx;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }

        public MessageId MessageId => MessageId.OptionSelected;
    }
}
