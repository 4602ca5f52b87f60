/*
 * Serializable payload for the WizardPiPlayed message. It holds either a skip, or a row with two
 * slot numbers, together with the sending player's index, which is -1 until assigned.
 */
using MIMELIO.Net;
using System;

namespace MIMELIO.Net.Payload 
{
    [Serializable]
    public class WizardPiPlayed : IPayload, IMessage
    {
        #region Members

        public bool Skip;
        public TargetRow Row;
        public int Slot0;
        public int Slot1;
        public int playerIdx = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless form marks a skip. Row, Slot0 and Slot1 stay at their default values.
        /// </summary>
        public WizardPiPlayed()
        {
            Skip = true;
        }

        public WizardPiPlayed(TargetRow row, int slot0, int slot1)
        {
            Skip = false;
            Row = row;
            Slot0 = slot0;
            Slot1 = slot1;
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
            get { return MessageId.WizardPiPlayed; }
        }

        #endregion
    }
}
