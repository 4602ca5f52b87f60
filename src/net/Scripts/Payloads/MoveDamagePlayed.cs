/*
 * Message for moving damage from one card to another for a character, or for skipping the move.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class MoveDamagePlayed : IPayload
    {
        public CharacterId CharacterId;
        public bool Skip;
        public int FromCardId;
        public int ToCardId;
        
        public int playerIdx = -1;

        /// <summary>
        /// Skip form: Skip is true, and FromCardId and ToCardId stay at 0.
        /// </summary>
        public MoveDamagePlayed(CharacterId characterId)
        {
            this.CharacterId = characterId;
            this.Skip = true;
        }
        
        /// <summary>
        /// Move form sets both card ids and sets Skip to false.
        /// </summary>
        public MoveDamagePlayed(CharacterId characterId, int fromCardId, int toCardId)
        {
            this.CharacterId = characterId;
            this.FromCardId = fromCardId;
            this.ToCardId = toCardId;
            this.Skip = false;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.MoveDamagePlayed;
    }
}
