/*
 * Message naming a hand card by its deck's CharacterId and a card id. The player index starts at
 * -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class HandCardSelected : IPayload
    {
        public CharacterId DeckId;
        public int CardId;

        public int playerIdx = -1;

        public HandCardSelected(CharacterId deckId, int cardId)
        {
            this.DeckId = deckId;
            this.CardId = cardId;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.HandCardSelected;
    }
}
