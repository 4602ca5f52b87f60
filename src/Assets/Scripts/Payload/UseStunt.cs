/*
 * Serializable payload with a CharacterId, which its only constructor sets, and the sending
 * player's index, which is -1 until assigned through PlayerIdx. It reports MessageId.UseStunt.
 */
using MIMELIO.Net;
using MIMELIO.Net.Payload;
using System;

namespace MIMELIO.Net.Payload 
{
    [Serializable]
    public class UseStunt : IPayload, IMessage
    {
        #region Members

        public CharacterId CharacterId;
        public int playerIdx = -1;

        #endregion

        #region Constructors

        public UseStunt(CharacterId characterId)
        {
            this.CharacterId = characterId;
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
            get { return MessageId.UseStunt; }
        }

        #endregion
    }
}
