/*
 * Serializable authentication request carrying player name, password and a protocol byte, plus the
 * reply carrying a success flag and error text.
 */
using System;

namespace MIMELIO.Net.InetClientMessage
{
    [Serializable]
    public class AuthenticateForGame
    {
        public string playerName;
        public string password;
        public byte protocol = 123;
    }

    [Serializable]
    public class AuthenticateForGameResponse
    {
        public bool ok = false;
        public string error = string.Empty;
    }
}
