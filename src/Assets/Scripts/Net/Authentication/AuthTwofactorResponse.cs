using System;

namespace MIMELIO.Net.Authentication
{
    [Serializable]
    public class AuthTwofactorResponse
    {
        /// <summary>
        /// Field names are serialized as-is; renaming one changes the key it reads.
        /// </summary>
        public string state;
        public string code;
        public string error = string.Empty; // empty string is success check
    }
}
