/*
 * Serializable record of an entitlement name, with its start and end times kept as strings.
 */
using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class EntitlementStatus
    {
        public string entitlement;
        public string start_time;
        public string end_time;
    }
}
