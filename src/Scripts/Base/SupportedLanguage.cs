/*
 * Serializable pair of a language's display name and its locale string.
 */
using System;

namespace MIMELIO
{
    [Serializable]
    public class SupportedLanguage
    {
        public String DisplayName;
        public String Locale;
    }
}
