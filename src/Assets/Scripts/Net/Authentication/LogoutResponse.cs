/*
 * Serializable record whose only field is the boolean ok.
 */
using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class GameLogoutResponse
    {
        public bool ok;
    }
}
