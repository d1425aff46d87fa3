/*
 * Sets up FastReport, which shows the query reports (designer and preview): no progress window of
 * its own, and its UI texts in the language of the app's culture.
 */
using System;
using System.Globalization;
using System.IO;
using FastReport.Utils;

namespace iSiMAN5.App.Model.Queries
{
    static class FastReportHelper
    {
        public static void InitFastReport()
        {
            Config.ReportSettings.ShowProgress = false;
            LoadLocalization();
        }

        /// <summary>
        /// Loads Localization/&lt;Language&gt;.frl beside the program (e.g. German.frl for de-DE);
        /// English, FastReport's own language, when there is no such file.
        /// </summary>
        public static void LoadLocalization()
        {
            CultureInfo culture = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture ?? CultureInfo.CurrentUICulture;
            while (!culture.IsNeutralCulture && culture.Parent != CultureInfo.InvariantCulture)
                culture = culture.Parent;

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", culture.EnglishName + ".frl");
            if (File.Exists(file))
                Res.LoadLocale(file);
            else
                Res.LoadEnglishLocale();
        }
    }
}
