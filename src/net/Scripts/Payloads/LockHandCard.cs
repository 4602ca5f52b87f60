/*
 * Message naming a hand card by deck CharacterId and card id, with an IgnoreFate flag.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class LockHandCard : IPayload
    {
        public CharacterId DeckId;
        public int CardId;
        public bool IgnoreFate;
        
        public int playerIdx = -1;

        /// <summary>
        /// The two-argument form leaves IgnoreFate false; the three-argument form sets it
        /// explicitly.
        /// </summary>
        public LockHandCard(CharacterId deckId, int cardId)
        {
            this.DeckId = deckId;
            this.CardId = cardId;
            this.IgnoreFate = false;
        }
        
        public LockHandCard(CharacterId deckId, int cardId, bool ignoreFate)
        {
            this.DeckId = deckId;
            this.CardId = cardId;
            this.IgnoreFate = ignoreFate;
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.LockHandCard;
    }
}
