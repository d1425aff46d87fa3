// Stand-in for the package Korzh.Utils, which is not served here: a text storage keyed by message
// code, filled from resources, ".properties" style files (code=text per line) or streams.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Korzh.Utils
{
    public class TextStorage
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Returns the text for the code, or the code itself when no text is known.</summary>
        public string Get(string code)
        {
            if (code == null) return "";
            return _texts.TryGetValue(code, out var text) ? text : code;
        }

        public void Put(string code, string value) => _texts[code] = value;

        public void LoadFromResources(ResourceManager resManager)
        {
            var set = resManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            if (set == null) return;
            foreach (DictionaryEntry entry in set)
                if (entry.Value is string s) Put(entry.Key.ToString(), s);
        }

        public void LoadFromFile(string path)
        {
            using var stream = File.OpenRead(path);
            LoadFromStream(stream);
        }

        /// <summary>Loads "base.culture.ext" (e.g. msgs.de-DE.properties), falling back to the
        /// neutral culture and then to "base.ext".</summary>
        public void LoadFromFileForCulture(string baseFileName, CultureInfo cultureInfo = null, string fileExt = "properties")
        {
            cultureInfo ??= CultureInfo.CurrentUICulture;
            foreach (var name in new[] { cultureInfo.Name, cultureInfo.TwoLetterISOLanguageName }) {
                var path = $"{baseFileName}.{name}.{fileExt}";
                if (!string.IsNullOrEmpty(name) && File.Exists(path)) { LoadFromFile(path); return; }
            }
            var basePath = $"{baseFileName}.{fileExt}";
            if (File.Exists(basePath)) LoadFromFile(basePath);
        }

        /// <summary>Reads lines "code=text"; lines starting with # or ! are comments.</summary>
        public void LoadFromStream(Stream stream)
        {
            using var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null) {
                line = line.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == '!') continue;
                int pos = line.IndexOf('=');
                if (pos <= 0) continue;
                Put(line.Substring(0, pos).Trim(), line.Substring(pos + 1).Trim().Replace("\\n", "\n"));
            }
        }
    }

    /// <summary>
    /// Holds one storage per id (null means the default one). A new storage is filled from the
    /// named resources of the given assembly when they exist.
    /// </summary>
    public class TextStorageMap
    {
        private readonly string _resBaseName;
        private readonly Assembly _assembly;
        private readonly Dictionary<string, TextStorage> _storages = new Dictionary<string, TextStorage>();

        public TextStorageMap(string resBaseName, Assembly assembly)
        {
            _resBaseName = resBaseName;
            _assembly = assembly;
        }

        public TextStorage GetStorage(string id)
        {
            id ??= "";
            lock (_storages) {
                if (!_storages.TryGetValue(id, out var storage)) {
                    storage = new TextStorage();
                    LoadNative(storage);
                    _storages[id] = storage;
                }
                return storage;
            }
        }

        public void ReloadNativeResources(string id) => LoadNative(GetStorage(id));

        private void LoadNative(TextStorage storage)
        {
            if (_assembly == null || Array.IndexOf(_assembly.GetManifestResourceNames(), _resBaseName + ".resources") < 0)
                return;
            storage.LoadFromResources(new ResourceManager(_resBaseName, _assembly));
        }
    }
}
