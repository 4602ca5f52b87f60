/*
 * Message listing chosen cards as PlayerCardId values, plus a player index defaulting to -1.
 */
using System.Collections.Generic;
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class CardsSelected : IPayload
    {
        public List<PlayerCardId> Cards;

        public int playerIdx = -1;

        public CardsSelected(List<PlayerCardId> cards)
        {
            // The caller's list is copied, so later changes to it don't alter the message. A null
            // list throws ArgumentNullException.
            this.Cards = new List<PlayerCardId>(cards);
        }

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.CardsSelected;
    }
}
