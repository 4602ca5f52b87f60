/*
 * Broadcasting through this bridge neither sends nor queues the payload, and returns 0.
 */
using UnityEngine;
using MIMELIO.Net.Payload;

namespace MIMELIO.Net
{
	public class SteamBridge: Bridge
	{
        public SteamBridge() : base()
        {
        }

        public override uint BroadcastMessage(MIMELIO.Net.Payload.IPayload payload)
        {
            return 0;
        }
    }
}
