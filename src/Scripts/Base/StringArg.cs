/*
 * Deferred localized text: keeps a domain and key, and looks the text up through
 * LocalizationManager on each GetString call.
 */
using System;
using MIMELIO.Core;

namespace MIMELIO
{
    [Serializable]
    public class StringArg
    {
        public StringDomain Domain;
        public string Key;

        public StringArg(StringDomain domain, string key)
        {
            Domain = domain;
            Key = key;
        }

        public string GetString()
        {
            return LocalizationManager.GetString(Domain, Key);
        }
    }
}
