/*
 * Message for a hand card played on several targets, each paired with a damage amount as a
 * TargetAndDamage.
 */
using System.Collections.Generic;
using MIMELIO.Data;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PlayHandCardOnTargetsWithDamage : IPayload
    {
        public CharacterId CharacterId;
        public int ActionId;
        public List<TargetAndDamage> Targets;
        
        public int playerIdx = -1;

        public PlayHandCardOnTargetsWithDamage(
            CharacterId deckId, 
            int actionId, 
            List<TargetAndDamage> targets)
        {
            // The deckId parameter fills the CharacterId field.
            this.CharacterId = deckId;
            this.ActionId = actionId;
            // The list is copied, so the message doesn't change when the caller's list does.
            this.Targets = new List<TargetAndDamage>(targets);
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayHandCardOnTargetsWithDamage;
    }
}
