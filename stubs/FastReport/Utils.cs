// Stand-in for FastReport's settings and UI texts (package not served: a commercial report engine).
// Plain stand-in: the settings are held, and a locale file is read and kept as the current texts.
using System.IO;

namespace FastReport.Utils
{
    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }

    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public static class Res
    {
        /// <summary>The text of the locale file last loaded; null for the built-in English texts.</summary>
        public static string Locale { get; private set; }

        public static void LoadLocale(string fileName) => Locale = File.ReadAllText(fileName);

        public static void LoadEnglishLocale() => Locale = null;
    }
}
