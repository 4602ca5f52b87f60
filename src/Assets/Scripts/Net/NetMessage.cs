using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Net
{
    /// <summary>
    /// A networked message i.e. a message serialised so it can be sent over a network.
    /// </summary>
    [System.Serializable]
    public class NetMessage
    {
        public MessageId Id;
        public uint Serial;
        /// <summary>
        /// Shown code uses -1 for messages meant for all recipients.
        /// </summary>
        public int ToAddress;
        /// <summary>
        /// Holds the payload already serialised as JSON. UnpackMessage picks the type to decode it
        /// into from Id.
        /// </summary>
        public string Payload;

        /// <summary>
        /// Construct a new message with the given properties.
        /// </summary>
        /// <param name="id">Message type</param>
        /// <param name="serial">Serial number of the message</param>
        /// <param name="toAddress">Destination address</param>
        /// <param name="payload">Serialised payload</param>
        public NetMessage(MessageId id, uint serial, int toAddress, string payload)
        {
            Id = id;
            Serial = serial;
            ToAddress = toAddress;
            Payload = payload;
        }
    }
}
