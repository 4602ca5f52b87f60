/*
 * Message carrying a boolean response, plus a player index defaulting to -1.
 */
namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class ShowdownPollResponse : IPayload
    {
        public bool Response;
        
        public int playerIdx = -1;
        
        public ShowdownPollResponse(bool response)
        {
            Response = response;
        }

        public MessageId MessageId => MessageId.ShowdownPollResponse;
        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
    }
}
