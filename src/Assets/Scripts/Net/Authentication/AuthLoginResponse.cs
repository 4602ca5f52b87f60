/*
 * Serializable record of state, code, a two-factor flag and an error string that defaults to
 * empty.
 */
using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class AuthLoginResponse
    {
        public string state;
        public bool twofactor;
        public string code;
        public string error = string.Empty;
    }
}
