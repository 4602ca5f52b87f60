/*
 * Message describing a card move within a TargetRow from one slot to another, or a skip.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class CardMoved : IPayload
    {
        public bool Skip;
        public TargetRow Row;
        public int Slot0;
        public int Slot1;
        
        public int playerIdx = -1;

        /// <summary>
        /// The parameterless form is the skip: Skip is true, and Row and both slots keep their
        /// defaults.
        /// </summary>
        public CardMoved()
        {
            this.Skip = true;
        }
        
        /// <summary>
        /// Any real move sets Skip to false, so readers can check Skip before using the other
        /// fields.
        /// </summary>
        public CardMoved(TargetRow row, int slot0, int slot1)
        {
            this.Skip = false;
            this.Row = row;
            this.Slot0 = slot0;
            this.Slot1 = slot1;
        }
        
        public int PlayerIdx
        {
            get => this.playerIdx;
            set => this.playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.CardMoved;
    }
}
