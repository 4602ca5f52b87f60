namespace MIMELIO.Net.Payload
{
    /// <summary>
    /// This message notifies the client that their game has started
    /// </summary>
    [System.Serializable]
    public class StartGame : IPayload
    {
        public Data.GameState GameState;
        
        /// <summary>
        /// Stays -1 until PlayerIdx is assigned; the constructor fills only GameState.
        /// </summary>
        public int playerIdx = -1;

        public StartGame(Data.GameState gameState)
        {
            this.GameState = gameState;
        }
        
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.StartGame;
    }
}
