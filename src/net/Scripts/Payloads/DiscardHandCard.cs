/*
 * Message naming a hand card by its deck's CharacterId and a card id. The player index defaults to
 * -1 and goes through PlayerIdx.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class DiscardHandCard : IPayload
    {
        public CharacterId DeckId;
        public int CardId;
        
        public int playerIdx = -1;

        public DiscardHandCard(CharacterId deckId, int cardId)
        {
            this.DeckId = deckId;
            this.CardId = cardId;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.DiscardHandCard;
    }
}
