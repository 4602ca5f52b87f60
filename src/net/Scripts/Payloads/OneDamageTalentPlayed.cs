/*
 * Message naming a character and one target card id, both set by the constructor. The player index
 * stays -1 until PlayerIdx assigns it.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class OneDamageTalentPlayed : IPayload
    {
        public CharacterId CharacterId;
        public int TargetCardId;
        
        public int playerIdx = -1;

        public OneDamageTalentPlayed(CharacterId characterId, int targetCardId)
        {
            this.CharacterId = characterId;
            this.TargetCardId = targetCardId;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.OneDamageTalentPlayed;
    }
}
