/*
 * Message payload for a canceled game, holding one player index that stays -1 until assigned.
 */
namespace MIMELIO.Net.Payload
{
    public class GameCanceled : IPayload
    {
        public int playerIdx = -1;

        public GameCanceled()
        {
            
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        /// <summary>
        /// Fixed tag for this payload type, independent of the player index.
        /// </summary>
        public MessageId MessageId => MessageId.GameCanceled;
    }
}
