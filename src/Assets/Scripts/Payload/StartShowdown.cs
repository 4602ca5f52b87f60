/*
 * Message payload whose only data is the sending player's index, which is -1 until set through
 * PlayerIdx. Its MessageId is always StartShowdown.
 */
using MIMELIO.Net;

namespace MIMELIO.Net.Payload
{
    public class StartShowdown : IPayload, IMessage
    {
        #region Members

        public int playerIdx = -1;

        #endregion

        #region Properties

        public int PlayerIdx
        {
            get { return playerIdx; }
            set { playerIdx = value; }
        }

        public MessageId MessageId
        {
            get { return MessageId.StartShowdown; }
        }

        #endregion
    }
}
