/*
 * Message wrapping one Data.GameState value, tagged with MessageId GameState. The player index
 * stays -1 until assigned.
 */
namespace MIMELIO.Net.Payload
{
    /// <summary>
    /// The current full game state
    /// </summary>
    [System.Serializable]
    public class FullGameState : IPayload
    {
        public Data.GameState GameState;
        
        public int playerIdx = -1;

        public FullGameState(Data.GameState gameState)
        {
            this.GameState = gameState;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.GameState;
    }
}
