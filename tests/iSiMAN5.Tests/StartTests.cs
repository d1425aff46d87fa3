/*
 * Tests DataTableLocalizationProvider against XML tables written to unique temp files by
 * WriteTable. They cover culture lookup with parent fallback, renames, additions and removals that
 * survive Save and reload, and LocalizationHelper's global provider. The last test changes
 * CurrentUICulture and the static LocalizationHelper.Provider, which is state other code in the
 * process can see.
 */
using System;
using System.Globalization;
using System.IO;
using iSiMAN5.App.Localization;
using Xunit;

namespace iSiMAN5.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Target object for the Localize extension, which writes the text into Title.
        /// </summary>
        public class Holder { public string Title { get; set; } }

        static string WriteTable(string lastChange = "2020-01-01T00:00:00")
        {
            string path = Path.Combine(Path.GetTempPath(), "loc-" + Guid.NewGuid().ToString("N") + ".xml");
            // Braces are doubled in the interpolated string, so the file holds a literal {0}.
            // Messages.Updated has only an en value.
            File.WriteAllText(path, $@"<localization lastChangeDate=""{lastChange}"" cultures=""en;de"">
  <text key=""Ok""><value culture=""en"">Fine</value><value culture=""de"">Gut</value></text>
  <text key=""Messages.Updated""><value culture=""en"">Updated to {{0}}</value></text>
</localization>");
            return path;
        }

        [Fact]
        public void Provider_finds_text_in_culture_or_its_parent()
        {
            var provider = new DataTableLocalizationProvider(WriteTable());
            // de-AT has no value of its own and falls back to its parent culture, de.
            Assert.Equal("Gut", provider.GetText("Ok", new CultureInfo("de-AT")));
            Assert.Equal("Fine", provider.GetText("Ok", new CultureInfo("en")));
            // Missing de text gives null; the lookup does not fall back to en.
            Assert.Null(provider.GetText("Messages.Updated", new CultureInfo("de")));
            Assert.Null(provider.GetText("Missing", new CultureInfo("en")));
            Assert.Equal(new DateTime(2020, 1, 1), provider.LastChangeDate);
        }

        [Fact]
        public void SetTranslation_renames_and_adds_and_survives_save_and_reload()
        {
            var provider = new DataTableLocalizationProvider(WriteTable());
            // A rename as TranslationViewModel.DataChanged passes it: once per culture, each with the original key.
            provider.SetTranslation("en", "Ok", "Okay", "Fine");
            provider.SetTranslation("de", "Ok", "Okay", "Prima");
            // A null original key adds a new entry, and fr adds a culture that was not in the
            // table.
            provider.SetTranslation("fr", null, "New", "Nouveau");
            provider.RemoveTranslation("Messages.Updated");
            string copy = Path.GetTempFileName();
            provider.Save(copy);

            var reloaded = new DataTableLocalizationProvider(copy);
            Assert.Equal("Prima", reloaded.GetText("Okay", new CultureInfo("de")));
            Assert.Equal("Fine", reloaded.GetText("Okay", new CultureInfo("en")));
            Assert.Null(reloaded.GetText("Ok", new CultureInfo("en")));
            Assert.Equal("Nouveau", reloaded.GetText("New", new CultureInfo("fr")));
            Assert.Null(reloaded.GetText("Messages.Updated", new CultureInfo("en")));
            // One column besides the cultures, which are en, de and fr.
            Assert.Equal(3, reloaded.GetData().Columns.Count - 1);
        }

        [Fact]
        public void Helper_localizes_and_follows_edits_after_save_and_reset()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en");
            // A far-future lastChangeDate is written, and UpdateProvider is expected to accept
            // this provider as LocalizationHelper.Provider.
            string path = WriteTable("9999-01-01T00:00:00");
            Assert.True(LocalizationHelper.UpdateProvider(new DataTableLocalizationProvider(path)));
            var provider = LocalizationHelper.Provider;

            // The {0} in the en text is filled with 5.1.
            Assert.Equal("Updated to 5.1", LocalizationHelper.GetLocalized("Messages.Updated", "5.1"));
            Assert.Equal("Missing", "Missing".GetLocalized());
            // By default a missing key returns the key itself; passing false returns null.
            Assert.Null("Missing".GetLocalized(false));
            var holder = new Holder().Localize("Ok");
            Assert.Equal("Fine", holder.Title);

            provider.SetTranslation("en", "Ok", "Ok", "Good");
            provider.Save(provider.FilePath ?? path);
            // Good is saved to disk and Unsaved is only in memory. Reset reloads the file, and the
            // holder's Title follows the reload back to Good.
            provider.SetTranslation("en", "Ok", "Ok", "Unsaved");
            provider.Reset();
            Assert.Equal("Good", holder.Title);
        }
    }
}
