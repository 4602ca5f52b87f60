/*
 * Loads localized strings from CSV text assets into three dictionaries, one per string domain, and
 * serves them through static accessors. Initialize stores the instance and options and picks the
 * locale, either from the options or by matching the system language with a fallback to en_US. It
 * then loads each domain's asset for that locale. Each row after the header is split, unescaped
 * and token-substituted, and is kept only if its platform column is empty or mobile. Every static
 * member reads the last initialized instance, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MIMELIO.Data;
using UnityEngine;

namespace MIMELIO.Core
{
    /// <summary>
    /// Handles core text localization.
    /// </summary>
    [Serializable]
    public class LocalizationManager
    {
        /// <summary>
        /// Field order in a CSV row; the ordinals index the split fields, so a usable row needs at
        /// least three of them.
        /// </summary>
        private enum CsvColumn
        {
            Key,
            Platform,
            Value
        }

        // -------------------------------------------------------------------------
        #region Constants

        private const string Platform = "mobile";
        private const string DefaultLocale = "en_US";
        /// <summary>
        /// Size of _strings; GetString indexes it with (int)domain, and _stringDomains needs at
        /// least this many names.
        /// </summary>
        private const int StringDomainCount = 3;

        #endregion

        // -------------------------------------------------------------------------
        #region Serialized fields

        [SerializeField]
        private string[] _stringDomains;
        [SerializeField]
        private List<SupportedLanguage> _supportedLanguages;
        [SerializeField]
        private List<DetectableLanguage> _detectableLanguages;

        #endregion

        // -------------------------------------------------------------------------
        #region Properties

        public static List<SupportedLanguage> SupportedLanguages { get { return _instance._supportedLanguages; } }
        public static List<DetectableLanguage> DetectableLanguages { get { return _instance._detectableLanguages; } }
        public static string Locale { get { return _instance._locale; } }
        public static string LocaleDisplayName { get { return _instance._localeDisplayName; } }
        public static int LocaleIndex { get { return _instance._localeIndex; } }
        public static bool Initialized { get { return _instance != null; } }

        #endregion

        // -------------------------------------------------------------------------
        #region Instance data

        private string _locale;
        private string _localeDisplayName;
        /// <summary>
        /// Index of the current locale in _supportedLanguages; it and the display name keep their
        /// old values when the locale is not listed there.
        /// </summary>
        private int _localeIndex;
        private Dictionary<string, string>[] _strings = new Dictionary<string, string>[StringDomainCount];
        private Options _options;

        #endregion

        // -------------------------------------------------------------------------
        #region Singleton data

        const string SubPattern = @"\{(\w+)\}";

        /// <summary>
        /// Replaces {name} tokens in CSV values, matching names case-insensitively, so {sixdice}
        /// also becomes a die symbol. The numeric entries map to themselves so format placeholders
        /// like {0} survive, and unlisted tokens stay as written.
        /// </summary>
        Dictionary<string, string> Substitutions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["0"] = "{0}",
            ["1"] = "{1}",
            ["2"] = "{2}",
            ["3"] = "{3}",
            ["4"] = "{4}",
            ["5"] = "{5}",
            ["6"] = "{6}",
            ["7"] = "{7}",
            ["8"] = "{8}",
            ["9"] = "{9}",
            ["10"] = "{10}",
            ["11"] = "{11}",
            ["12"] = "{12}",
            ["13"] = "{13}",
            ["14"] = "{14}",
            ["15"] = "{15}",
            ["16"] = "{16}",

            ["OneDie"] = "⚀",
            ["TwoDice"] = "⚁",
            ["ThreeDice"] = "⚂",
            ["FourDice"] = "⚃",
            ["FiveDice"] = "⚄",
            ["SixDice"] = "⚅",
            ["MinusDie"] = "⊟",
            ["BlankDie"] = "◻",
            ["PlusDie"] = "⊞",
            ["Star"] = "★",
            ["Infinity"] = "∞",
        };

        private static LocalizationManager _instance;

        #endregion

        // -------------------------------------------------------------------------
        #region Singleton implementation

        private void InitStringTables()
        {
            for (int i = 0; i < StringDomainCount; i++)
            {
                _strings[i] = new Dictionary<string, string>();
            }
        }

        private void ClearStringTables()
        {
            for (int i = 0; i < StringDomainCount; i++)
            {
                _strings[i].Clear();
            }
        }

        private string[] SplitCsvLine(string line)
        {
            // Each match is one field plus its trailing comma: a quoted field that may hold commas
            // and doubled quotes, an unquoted run, or an empty field. The row a,,"b, c" gives a,
            // an empty field, and b, c.
            var csvSplit = Regex.Matches(line, @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]*)),?)", RegexOptions.ExplicitCapture);
            int count = csvSplit.Count;
            if (count == 0)
            {
                return null;
            }

            string[] retVal = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Group 1 is x, the only capture under ExplicitCapture. Doubled quotes become one,
                // and a literal backslash followed by n becomes a real line break.
                var val = csvSplit[i].Groups[1].Value.Replace("\"\"", "\"").Replace(@"\n", Environment.NewLine);
                retVal[i] = Regex.Replace(val, SubPattern, (match) => { string sub; return Substitutions.TryGetValue(match.Groups[1].Value, out sub) ? sub : match.Value; });
            }

            return retVal;
        }

        private void ProcessStringTableEntry(int domain, string line)
        {
            var fields = SplitCsvLine(line);
            if (fields == null)
            {
                return;
            }
            // An empty line still yields one empty match, so it is logged here rather than dropped
            // by the null check.
            if (fields.Length < (int)CsvColumn.Value + 1)
            {
                Debug.LogFormat("Skipping line without enough values: {0}", line);
                return;
            }

            string platform = fields[(int)CsvColumn.Platform];
            if (platform.Length > 0 && platform != Platform)
            {
                return;
            }

            try
            {
                // Add throws on a repeated key, so the first row with that key wins and later ones
                // are only logged.
                _strings[domain].Add(fields[(int)CsvColumn.Key], fields[(int)CsvColumn.Value]);
            }
            catch (System.ArgumentException)
            {
                Debug.LogError("Duplicate string key: " + fields[(int)CsvColumn.Key]);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Error adding string domain {0} key {1} value {2} from '{3}'", domain, CsvColumn.Key, CsvColumn.Value, line);
                Debug.LogException(e);
            }
        }

        private void UpdateLocale()
        {
            // Takes the first detectable language whose Id equals the system language, or en_US if
            // none matches.
            if (_options.AutodetectLanguage)
            {
                var systemLanguage = Application.systemLanguage;
                _locale = DefaultLocale;
                for (int i = 0; i < _detectableLanguages.Count; i++)
                {
                    if (systemLanguage == _detectableLanguages[i].Id)
                    {
                        _locale = _detectableLanguages[i].Locale;
                        break;
                    }
                }
            }
            else
            {
                _locale = _options.Locale;
            }

            for (int i = 0; i < _supportedLanguages.Count; i++)
            {
                if (_locale == _supportedLanguages[i].Locale)
                {
                    _localeDisplayName = _supportedLanguages[i].DisplayName;
                    _localeIndex = i;
                    break;
                }
            }
        }

        private void LoadStringTables()
        {
            UpdateLocale();
            for (int i = 0; i < StringDomainCount; i++)
            {
                // A domain named UI in en_US loads Localization/UI - en_US. The asset must exist;
                // a missing one leaves asset null and the next line throws.
                var asset = (TextAsset)Resources.Load("Localization/" + _stringDomains[i] + " - " + _locale, typeof(TextAsset));
                // Lines are split before CSV parsing, so each row must sit on one physical line,
                // and breaks inside a value use the \n escape.
                var split = asset.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Skip first line (header row).
                for (int j = 1; j < split.Length; j++)
                {
                    ProcessStringTableEntry(i, split[j]);
                }
            }
        }

        #endregion

        // -------------------------------------------------------------------------
        #region Public interface

        public void Initialize(MIMELIO.Data.Options options)
        {
            Debug.Log("Initializing localization manager");

            _instance = this;
            _options = options;
            InitStringTables();
            LoadStringTables();
        }

        public static void Reset()
        {
            // Clearing first keeps reloaded rows from counting as duplicates. The locale is chosen
            // again from the same Options object, so changes made to it since Initialize take
            // effect.
            _instance.ClearStringTables();
            _instance.LoadStringTables();
        }

        public static string GetString(StringDomain domain, string key)
        {
            string retVal;
            var table = _instance._strings[(int)domain];
            if (table.TryGetValue(key, out retVal))
            {
                return retVal;
            }

            // A missing key shows this marker instead of returning null.
            return "[*-???-*]";
        }

        #endregion
    }
}
