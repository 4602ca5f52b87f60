/*
 * Message for a hand card that hits a primary target and, optionally, a second target with its own
 * damage amount.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class PlayHandCardOnTargetAndAdjacent : IPayload
    {
        public CharacterId CharacterId;
        public int ActionId;
        public int PrimaryTarget;
        public int SecondaryTarget;
        public int SecondaryDamage;
        
        public int playerIdx = -1;

        /// <summary>
        /// Primary-only form: SecondaryTarget is set to -1 and SecondaryDamage to 0, the values
        /// this form uses when no second target is given.
        /// </summary>
        public PlayHandCardOnTargetAndAdjacent(
            CharacterId characterId, 
            int actionId, 
            int targetId)
        {
            this.CharacterId = characterId;
            this.ActionId = actionId;
            this.PrimaryTarget = targetId;
            this.SecondaryTarget = -1;
            this.SecondaryDamage = 0;
        }
        
        /// <summary>
        /// Full form stores all five values exactly as passed.
        /// </summary>
        public PlayHandCardOnTargetAndAdjacent(
            CharacterId characterId, 
            int actionId, 
            int primaryTarget,
            int secondaryTarget,
            int secondaryDamage)
        {
            this.CharacterId = characterId;
            this.ActionId = actionId;
            this.PrimaryTarget = primaryTarget;
            this.SecondaryTarget = secondaryTarget;
            this.SecondaryDamage = secondaryDamage;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.PlayHandCardOnTargetAndAdjacent;
    }
}
