/*
 * The translation table: one row per key, a "key" column and one column per culture name. It is
 * read from and saved to an XML file (localization.xml in the data folder), answers the lookups of
 * WPFLocalizeExtension as its provider, and is what the Translations screen edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using WPFLocalizeExtension.Providers;

namespace iSiMAN5.App.Localization
{
    public class DataTableLocalizationProvider : ILocalizationProvider
    {
        public const string KEY_COLUMN = "key";

        /// <summary>
        /// Guards _table, which Load and ReplaceWith swap as a whole under it. Each lookup or edit
        /// therefore works on one table, either the old one or the new one.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Stays null when the provider is built from a stream. LocalizationHelper checks FilePath
        /// for null before saving a replacement there.
        /// </summary>
        private readonly string _filePath;
        private DataTable _table;

        public DataTableLocalizationProvider(string filePath)
        {
            _filePath = filePath;
            // The stream is closed once Load has read the whole document into a new table.
            using (var stream = File.OpenRead(filePath))
                Load(stream);
        }

        public DataTableLocalizationProvider(Stream stream)
        {
            Load(stream);
        }

        public DateTime LastChangeDate { get; set; }

        public string FilePath => _filePath;

        public ObservableCollection<CultureInfo> AvailableCultures { get; } = new ObservableCollection<CultureInfo>();

        public event ProviderChangedEventHandler ProviderChanged;
        public event ProviderErrorEventHandler ProviderError;
        public event ValueChangedEventHandler ValueChanged;

        private void Load(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            var table = new DataTable("localization");
            table.Columns.Add(KEY_COLUMN, typeof(string));
            // The primary key lets Rows.Find look rows up by key. It also makes a repeated key, or
            // a text without a key attribute, throw when its row is added.
            table.PrimaryKey = new[] { table.Columns[KEY_COLUMN] };
            // Declares cultures that may have no values yet. For example, "de-DE;en" adds two
            // columns, while a missing attribute or the empty entries of ";;" add none.
            foreach (string culture in ((string)root.Attribute("cultures") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                AddCulture(table, culture);
            foreach (XElement text in root.Elements("text"))
            {
                DataRow row = table.NewRow();
                row[KEY_COLUMN] = (string)text.Attribute("key");
                foreach (XElement value in text.Elements("value"))
                {
                    string culture = (string)value.Attribute("culture");
                    // Cultures that appear only on value elements still get a column before
                    // row[culture] is written.
                    AddCulture(table, culture);
                    row[culture] = value.Value;
                }
                table.Rows.Add(row);
            }
            // The loaded rows then count as unchanged rather than added.
            table.AcceptChanges();
            lock (_lock)
            {
                // A file without a date gets MinValue, so any dated file is newer when
                // LastChangeDate values are compared.
                LastChangeDate = (DateTime?)root.Attribute("lastChangeDate") ?? DateTime.MinValue;
                _table = table;
            }
            AvailableCultures.Clear();
            // Each non-key column name becomes a CultureInfo. A name that is no culture name makes
            // the constructor throw, after _table has already been replaced.
            foreach (DataColumn column in table.Columns)
                if (column.ColumnName != KEY_COLUMN)
                    AvailableCultures.Add(new CultureInfo(column.ColumnName));
        }

        private static void AddCulture(DataTable table, string culture)
        {
            if (!table.Columns.Contains(culture))
                table.Columns.Add(culture, typeof(string));
        }

        /// <summary>A copy of the table to show and edit; changes reach the provider through SetTranslation.</summary>
        public DataTable GetData()
        {
            // The caller gets its own table, so edits to it do not reach _table.
            lock (_lock)
                return _table.Copy();
        }

        public IEnumerable<string> GetKeys(string prefix)
        {
            lock (_lock)
                return _table.Rows.Cast<DataRow>().Select(r => (string)r[KEY_COLUMN]).Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList();
        }

        /// <summary>The text of the key in the culture, else in its parent cultures; null when there is none.</summary>
        public string GetText(string key, CultureInfo culture)
        {
            lock (_lock)
            {
                // A null key gives null here instead of reaching Rows.Find.
                DataRow row = key == null ? null : _table.Rows.Find(key);
                if (row == null)
                    return null;
                // Walks from the culture to its parents and stops at the invariant culture, whose
                // name is empty. For example, de-AT tries de-AT and then de. A null culture gives
                // null.
                for (CultureInfo c = culture; c != null && c.Name != string.Empty; c = c.Parent)
                {
                    // Empty strings and DBNull cells are skipped, so the parent culture answers
                    // instead.
                    if (_table.Columns.Contains(c.Name) && row[c.Name] is string text && text.Length > 0)
                        return text;
                }
                return null;
            }
        }

        /// <summary>
        /// Sets the text of a key in a culture; the row found under originalKey takes the (new) key.
        /// A rename is passed once per culture, so after the first call the row is found under the new key.
        /// </summary>
        public void SetTranslation(string culture, string originalKey, string key, string value)
        {
            lock (_lock)
            {
                AddCulture(_table, culture);
                // Looks the row up by originalKey (or by key when that is null), then by key.
                // Renaming "a" to "b" over two cultures works this way: the first call finds "a"
                // and renames it, and the second finds "b".
                DataRow row = _table.Rows.Find(originalKey ?? key) ?? _table.Rows.Find(key);
                if (row == null)
                {
                    row = _table.NewRow();
                    row[KEY_COLUMN] = key;
                    _table.Rows.Add(row);
                }
                // Renames the row. If another row already holds key, the primary key constraint
                // throws here.
                row[KEY_COLUMN] = key;
                // Null is stored as DBNull, which GetText treats as missing and Save leaves out.
                row[culture] = (object)value ?? DBNull.Value;
            }
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(key, value, culture));
        }

        public void RemoveTranslation(string key)
        {
            lock (_lock)
            {
                DataRow row = _table.Rows.Find(key);
                if (row != null)
                    _table.Rows.Remove(row);
            }
            // Raised even when no row had the key.
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(key, null, null));
        }

        public void Save()
        {
            Save(_filePath);
        }

        public void Save(string path)
        {
            XElement root;
            lock (_lock)
            {
                // Every culture column is listed in the cultures attribute, so columns without any
                // values survive a save and reload.
                var cultures = _table.Columns.Cast<DataColumn>().Where(c => c.ColumnName != KEY_COLUMN).Select(c => c.ColumnName).ToList();
                root = new XElement("localization",
                    new XAttribute("lastChangeDate", LastChangeDate),
                    new XAttribute("cultures", string.Join(";", cultures)),
                    _table.Rows.Cast<DataRow>().Select(r => new XElement("text", new XAttribute("key", r[KEY_COLUMN]),
                        cultures.Where(c => r[c] is string).Select(c => new XElement("value", new XAttribute("culture", c), r[c])))));
            }
            // The file is written outside the lock, from the document built while the table was
            // locked.
            new XDocument(root).Save(path);
        }

        /// <summary>Drops unsaved changes by reading the file again and tells listeners.</summary>
        public void Reset()
        {
            // Replaces the table, date and AvailableCultures with the file's content, then signals
            // listeners with a null culture.
            using (var stream = File.OpenRead(_filePath))
                Load(stream);
            ProviderChanged?.Invoke(this, new ProviderChangedEventArgs(null));
        }

        /// <summary>Takes over the texts and date of another provider and tells listeners.</summary>
        internal void ReplaceWith(DataTableLocalizationProvider other)
        {
            lock (_lock)
            {
                // Takes a copy, so later edits to the other provider do not reach this one.
                _table = other.GetData();
                LastChangeDate = other.LastChangeDate;
            }
            AvailableCultures.Clear();
            foreach (CultureInfo culture in other.AvailableCultures)
                AvailableCultures.Add(culture);
            ProviderChanged?.Invoke(this, new ProviderChangedEventArgs(null));
        }

        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
            => new FQAssemblyDictionaryKey(key);

        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            string text = GetText(key, culture);
            // A missing key raises ProviderError and returns null to WPFLocalizeExtension.
            if (text == null)
                ProviderError?.Invoke(this, new ProviderErrorEventArgs(target, key, "Key " + key + " not found."));
            return text;
        }
    }
}
