using MIMELIO.Net.Payload;
using UnityEngine;

namespace MIMELIO.Net
{
    /// <summary>
    /// Experimental LAN-based game client - this is just for testing and not ready for prime-time.
    /// </summary>
    public class LanClient : NetBridge
    {
        /// <summary>
        /// null cannot convert to int, so this binds to the Dictionary/string[] constructor: the
        /// bridge starts in server mode and subscribes to InetDirectServer.Instance.
        /// </summary>
        public LanClient() : base(null, null)
        {
            
        }
    }
}
