/*
 * Serializable result holding an ok flag, error text, a token, a nested user record and an array
 * of entitlement records.
 */
using MIMELIO.Net.Authentication;
using System;

namespace MIMELIO.Net.Authentication
{
	[Serializable]
    public class GameLoginResponse
    {
        public bool ok;
        public string error;
        public string token;
        public GameServerUser user;
        public EntitlementStatus[] entitlements;
    }
}
