// Stand-in for UnityEngine.Application and UnityEngine.SystemLanguage: folders on this machine (or from the environment), version, language.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Fixed here; Unity returns the company name set in the project's Player Settings.
        /// </summary>
        public static string companyName => "DefaultCompany";
        /// <summary>
        /// Fixed here; Unity returns the product name from the Player Settings, so the default
        /// persistent folder is always built from these two fixed names.
        /// </summary>
        public static string productName => "Game";
        // The build's version string; UNITY_APP_VERSION overrides it.
        public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") is { Length: > 0 } v ? v : "1.0";
        public static bool runInBackground { get; set; } = true;

        // Read at each access: UNITY_PERSISTENT_DATA_PATH when set, else <local application data>/<company>/<product>.
        public static string persistentDataPath => Folder(PersistentDataFolder());

        // Read at each access: UNITY_DATA_PATH when set, else a "Data" folder beside the running program.
        public static string dataPath => Folder(DataFolder());

        internal static string PersistentDataFolder()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            if (!string.IsNullOrEmpty(env)) return env;
            // Unity's Windows player puts persistentDataPath under the LocalLow folder, not under
            // this local application data folder.
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
            return Path.Combine(root, companyName, productName);
        }

        internal static string DataFolder()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
            return !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Data");
        }

        static string Folder(string path)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(path);
            // Unity gives forward slashes and no trailing separator.
            return path.Replace('\\', '/').TrimEnd('/');
        }

        public static SystemLanguage systemLanguage => LanguageOf(CultureInfo.CurrentCulture);

        internal static SystemLanguage LanguageOf(CultureInfo culture)
        {
            string name = culture.Name;
            if (name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                return name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO")
                    ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            switch (culture.TwoLetterISOLanguageName)
            {
                case "af": return SystemLanguage.Afrikaans;
                case "ar": return SystemLanguage.Arabic;
                case "eu": return SystemLanguage.Basque;
                case "be": return SystemLanguage.Belarusian;
                case "bg": return SystemLanguage.Bulgarian;
                case "ca": return SystemLanguage.Catalan;
                case "cs": return SystemLanguage.Czech;
                case "da": return SystemLanguage.Danish;
                case "nl": return SystemLanguage.Dutch;
                case "en": return SystemLanguage.English;
                case "et": return SystemLanguage.Estonian;
                case "fo": return SystemLanguage.Faroese;
                case "fi": return SystemLanguage.Finnish;
                case "fr": return SystemLanguage.French;
                case "de": return SystemLanguage.German;
                case "el": return SystemLanguage.Greek;
                case "he": return SystemLanguage.Hebrew;
                case "hu": return SystemLanguage.Hungarian;
                case "is": return SystemLanguage.Icelandic;
                case "id": return SystemLanguage.Indonesian;
                case "it": return SystemLanguage.Italian;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "lv": return SystemLanguage.Latvian;
                case "lt": return SystemLanguage.Lithuanian;
                case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
                case "pl": return SystemLanguage.Polish;
                case "pt": return SystemLanguage.Portuguese;
                case "ro": return SystemLanguage.Romanian;
                case "ru": return SystemLanguage.Russian;
                case "hr": case "sr": case "bs": return SystemLanguage.SerboCroatian;
                case "sk": return SystemLanguage.Slovak;
                case "sl": return SystemLanguage.Slovenian;
                case "es": return SystemLanguage.Spanish;
                case "sv": return SystemLanguage.Swedish;
                case "th": return SystemLanguage.Thai;
                case "tr": return SystemLanguage.Turkish;
                case "uk": return SystemLanguage.Ukrainian;
                case "vi": return SystemLanguage.Vietnamese;
                case "hi": return SystemLanguage.Hindi;
                // The invariant culture (no locale configured on this machine) reads as English.
                case "iv": return SystemLanguage.English;
                default: return SystemLanguage.Unknown;
            }
        }

        // No player to end here: the request is ignored.
        public static void Quit() { }

        // No browser here: the request is ignored.
        public static void OpenURL(string url) { }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
        Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
        Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42, Hindi = 43,
    }
}
