using System;
using System.Globalization;

namespace FENRELIX
{
    /// <summary>
    /// The language the game shows text in, as a culture code. Text itself is read per language
    /// by GameDataManager from the folder named by Lang.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The languages with translations, in the order the platform's language list uses.
        /// </summary>
        public static readonly string[] SupportedLanguageCodes = { "en", "fr", "it", "de", "es", "ru", "pl", "pt-BR" };

        public static string Lang { get; private set; } = SupportedLanguageCodes[0];

        /// <summary>
        /// Picks the start-up language: ConfigOptions.Language when set, else the system's
        /// language when it is supported, else English.
        /// </summary>
        public static void Init()
        {
            if (!SetLang(ConfigOptions.Language))
            {
                string code = Match(CultureInfo.CurrentUICulture.Name);
                Lang = code ?? SupportedLanguageCodes[0];
            }
        }

        /// <summary>
        /// Switches to the supported language matching code: exactly, ignoring case, or by its
        /// first two letters ("en-US" gives "en", "pt" gives "pt-BR"). Anything else is logged and
        /// leaves the language as it was. Returns whether the language was set.
        /// </summary>
        public static bool SetLang(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            string match = Match(code);
            if (match == null)
            {
                Log.Error("Unsupported language {0}; keeping {1}", code, Lang);
                return false;
            }
            Lang = match;
            return true;
        }

        private static string Match(string code)
        {
            foreach (string supported in SupportedLanguageCodes)
            {
                if (string.Equals(supported, code, StringComparison.OrdinalIgnoreCase))
                {
                    return supported;
                }
            }
            if (code.Length >= 2)
            {
                foreach (string supported in SupportedLanguageCodes)
                {
                    if (string.Compare(supported, 0, code, 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return supported;
                    }
                }
            }
            return null;
        }
    }
}
