/*
 * Join request carrying a game id, a password, a spectator flag and character permissions. The
 * permissions are packed into bits and held as base64 text in SerializedPermissions.
 */
using System;
using System.Collections;

namespace MIMELIO.Net.Payload
{
    [System.Serializable]
    public class Join : IPayload
    {
        public string GameId = string.Empty;
        public string Password = string.Empty;

        public string SerializedPermissions;
        public bool Spectator;
        
        public int playerIdx = -1;
        
        public Join()
        {
            
        }
        
        /// <summary>
        /// Note: because serialization does not currently work with, just serialize bool[] directly,
        /// we have to sacrifice some size here and represent it as a packed byte array
        /// </summary>
        public bool[] CharacterPermissions
        {
            get
            {
                // Decodes the base64 bytes into bits, least significant bit of each byte first, so
                // the array length is always a multiple of 8. Throws if SerializedPermissions is
                // still null.
                var array = Convert.FromBase64String(SerializedPermissions);
                var bits = new BitArray(array);
                var outBits = new bool[bits.Length];
                for (var i = 0; i < bits.Length; i++)
                {
                    outBits[i] = bits[i];
                }

                return outBits;
            }
            set
            {
                // Packs value into (n + 7) / 8 bytes and stores them as base64. Example: [true,
                // false, true] packs into the single byte 0x05, stored as "BQ==". It reads back as
                // eight values: true, false, true and five false.
                var bits = new BitArray(value.Length);
                for (var i = 0; i < value.Length; i++)
                {
                    bits[i] = value[i];
                }

                var array = new byte[(bits.Length + 7) / 8];
                bits.CopyTo(array,0);
                SerializedPermissions = Convert.ToBase64String(array);
            }
        }
        

        public int PlayerIdx
        {
            get => playerIdx;
            set => playerIdx = value;
        }
        
        public MessageId MessageId => MessageId.Join;
    }
}
