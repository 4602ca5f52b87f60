using System.Collections.Concurrent;
using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Net
{
    /// <summary>
    /// Represents the networking details at None level. Can be specialised in include details for a particular medium
    /// e.g. UDP etc etc etc.
    /// </summary>
    public class NetAgent
    {
        private ConcurrentQueue<NetMessage> _outgoingMessages = new ConcurrentQueue<NetMessage>();

        /// <summary>
        /// The counter is static, so one sequence is shared by every NetAgent. It is separate from
        /// NetBridge's counter.
        /// </summary>
        private static uint _serialNumber = 0;

        /// <summary>
        /// Utility method from inheriting classes to add an outgoing message to the queue
        /// </summary>
        public uint EnqueueOutgoingMessage(MessageId id, int address, string payload)
        {
            // Post-increment makes the first serial 0. In the default unchecked context the uint
            // wraps back to 0 after uint.MaxValue.
            uint serial = _serialNumber++;
            NetMessage message = new NetMessage(id, serial, address, payload);
            _outgoingMessages.Enqueue(message);
            return serial;
        }
    }
}
