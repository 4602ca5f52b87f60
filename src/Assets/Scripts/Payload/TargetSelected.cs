/*
 * Serializable payload with a target id, which its only constructor sets, and the sending player's
 * index, which stays -1 until assigned. It reports MessageId.TargetSelected.
 */
using MIMELIO.Net;
using System;

namespace MIMELIO.Net.Payload 
{
    [Serializable]
    public class TargetSelected : IPayload, IMessage
    {
        #region Members

        public int TargetId;
        public int playerIdx = -1;

        #endregion

        #region Constructors

        public TargetSelected(int targetId)
        {
            TargetId = targetId;
        }

        #endregion

        #region Properties

        public int PlayerIdx
        {
            get { return playerIdx; }
            set { playerIdx = value; }
        }

        public MessageId MessageId 
        {
            get { return MessageId.TargetSelected; }
        }

        #endregion
    }
}
