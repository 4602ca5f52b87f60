/*
 * Serializable record of nine string fields, including redirect and auth server URIs, a state, a
 * login code and a signature, with no logic of its own.
 */
using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class GameCodeResponse
    {
        public string redirectURI;
        public string response_type;
        public string client_id;
        public string expires;
        public string scope;
        public string state;
        public string login_code;
        public string signature;
        public string authServerURI;
    }
}
