/*
 * Queues each broadcast payload into the inherited incoming queue, so a standalone game receives
 * its own messages, and returns 0.
 */
using UnityEngine;
using System.Net.Sockets;
using MIMELIO.Net.Payload;

namespace MIMELIO.Net
{
    internal class StandaloneBridge : Bridge
    {
        public StandaloneBridge() : base()
        {
        }

        public override uint BroadcastMessage(MIMELIO.Net.Payload.IPayload payload)
        {
            _incomingPayloads.Enqueue(payload);
            return 0;
        }
    }
}
