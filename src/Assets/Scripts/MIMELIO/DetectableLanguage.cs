/*
 * Serializable pair linking a Unity SystemLanguage value to a locale string.
 */
using System;
using UnityEngine;

namespace MIMELIO
{
    [Serializable]
    public class DetectableLanguage
    {
        public SystemLanguage Id;
        public string Locale;
    }
}
