/*
 * Bridge subclass that passes -1 and null to NetBridge's constructor and adds nothing.
 */
using UnityEngine;

namespace MIMELIO.Net
{
    public class InetClient : NetBridge
    {
        public InetClient() : base(-1, null)
        {
        }
    }
}
