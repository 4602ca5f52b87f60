/*
 * Serializable StuntUsed message payload that holds either a turn or a target index, plus the
 * sending player's index.
 */
using MIMELIO.Net;
using System;

namespace MIMELIO.Net.Payload 
{
    [Serializable]
    public class StuntUsed : IPayload, IMessage
    {
        #region Members

        public Data.Turn Turn = new Data.Turn(-1, -1);
        public int Target = -1;
        public int playerIdx = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// Each constructor fills only one of Turn or Target, so the one that isn't used keeps its
        /// -1 default.
        /// </summary>
        public StuntUsed(Data.Turn turn)
        {
            Turn = turn;
        }

        public StuntUsed(int target)
        {
            Target = target;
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
            get { return MessageId.StuntUsed; }
        }

        #endregion
    }
}
