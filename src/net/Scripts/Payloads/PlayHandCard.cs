/*
 * Message for playing a hand card: the character, an action id and a list of target ids.
 */
using System.Collections.Generic;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PlayHandCard : IPayload
    {
        public CharacterId CharacterId;
        public int ActionId;
        public List<int> TargetIds;
        
        public int playerIdx = -1;

        /// <summary>
        /// The single-target form wraps the id in a one-element list, so TargetIds is a list in
        /// both forms.
        /// </summary>
        public PlayHandCard(CharacterId characterId, int actionId, int targetId)
        {
            this.CharacterId = characterId;
            this.ActionId = actionId;
            this.TargetIds = new List<int>(1) { targetId };
        }
        
        /// <summary>
        /// The list is copied, so later edits to the caller's list don't reach the message; a null
        /// list throws ArgumentNullException.
        /// </summary>
        public PlayHandCard(CharacterId characterId, int actionId, List<int> targetIds)
        {
            this.CharacterId = characterId;
            this.ActionId = actionId;
            this.TargetIds = new List<int>(targetIds);
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayHandCard;
    }
}
