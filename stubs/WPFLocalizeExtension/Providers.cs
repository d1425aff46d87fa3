// Stand-in for the package WPFLocalizeExtension, which is not served here: the provider contract
// the dictionary asks for texts, its events, and a default provider reading .resx resources.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public delegate void ProviderChangedEventHandler(object sender, ProviderChangedEventArgs args);
    public delegate void ProviderErrorEventHandler(object sender, ProviderErrorEventArgs args);
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);

    /// <summary>Raised when a provider's texts changed for an object (null: for all).</summary>
    public class ProviderChangedEventArgs : EventArgs
    {
        public ProviderChangedEventArgs(DependencyObject obj) { Object = obj; }
        public DependencyObject Object { get; }
    }

    public class ProviderErrorEventArgs : EventArgs
    {
        public ProviderErrorEventArgs(DependencyObject obj, string key, string message)
        {
            Object = obj;
            Key = key;
            Message = message;
        }
        public DependencyObject Object { get; }
        public string Key { get; }
        public string Message { get; }
    }

    /// <summary>Raised when one key's value changed.</summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(string key, object value, object tag)
        {
            Key = key;
            Value = value;
            Tag = tag;
        }
        public string Key { get; }
        public object Value { get; }
        public object Tag { get; }
    }

    public abstract class FullyQualifiedResourceKeyBase
    {
    }

    /// <summary>A key made of assembly, dictionary and key ("Assembly:Dictionary:Key").</summary>
    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public FQAssemblyDictionaryKey(string key, string assembly = null, string dictionary = null)
        {
            Key = key;
            Assembly = assembly;
            Dictionary = dictionary;
        }
        public string Key { get; }
        public string Assembly { get; }
        public string Dictionary { get; }

        public override string ToString()
            => string.Join(":", new[] { Assembly, Dictionary, Key }.Where(x => !string.IsNullOrEmpty(x)));
    }

    /// <summary>Source of localized values.</summary>
    public interface ILocalizationProvider
    {
        FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target);
        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);
        ObservableCollection<CultureInfo> AvailableCultures { get; }
        event ProviderChangedEventHandler ProviderChanged;
        event ProviderErrorEventHandler ProviderError;
        event ValueChangedEventHandler ValueChanged;
    }

    /// <summary>
    /// Reads values from compiled .resx resources. A key is "Assembly:Dictionary:Key", or just
    /// "Dictionary:Key" or "Key" in the entry assembly, the dictionary being "Resources" when not named.
    /// </summary>
    public class ResxLocalizationProvider : ILocalizationProvider
    {
        private static ResxLocalizationProvider _instance;
        private readonly ConcurrentDictionary<string, ResourceManager> _managers = new ConcurrentDictionary<string, ResourceManager>();

        public static ResxLocalizationProvider Instance => _instance ?? (_instance = new ResxLocalizationProvider());

        protected ResxLocalizationProvider()
        {
            // Lists only the invariant culture; the cultures found in satellite resources are not
            // added here, as the library's provider adds them.
            AvailableCultures = new ObservableCollection<CultureInfo> { CultureInfo.InvariantCulture };
        }

        public ObservableCollection<CultureInfo> AvailableCultures { get; }

        /// <summary>
        /// Nothing here raises ProviderChanged or ValueChanged; only ProviderError is raised. The
        /// library's provider raises ProviderChanged, for example when default assembly or
        /// dictionary settings change.
        /// </summary>
        public event ProviderChangedEventHandler ProviderChanged;
        public event ProviderErrorEventHandler ProviderError;
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// target is not consulted: no default assembly or dictionary is read from the element, as
        /// the library does, so a bare key such as "Title" is looked up in the entry assembly's
        /// Resources dictionary.
        /// </summary>
        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            var parts = (key ?? string.Empty).Split(':');
            if (parts.Length >= 3)
                return new FQAssemblyDictionaryKey(parts[2], parts[0], parts[1]);
            if (parts.Length == 2)
                return new FQAssemblyDictionaryKey(parts[1], null, parts[0]);
            return new FQAssemblyDictionaryKey(key);
        }

        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            var fqKey = (FQAssemblyDictionaryKey)GetFullyQualifiedResourceKey(key, target);
            var manager = GetResourceManager(fqKey.Assembly, fqKey.Dictionary ?? "Resources");
            if (manager == null)
            {
                ProviderError?.Invoke(this, new ProviderErrorEventArgs(target, key, "No resource dictionary found for " + fqKey + "."));
                return null;
            }
            var value = manager.GetObject(fqKey.Key, culture);
            if (value == null)
                ProviderError?.Invoke(this, new ProviderErrorEventArgs(target, key, "Key " + fqKey.Key + " not found."));
            return value;
        }

        private ResourceManager GetResourceManager(string assemblyName, string dictionary)
        {
            var assembly = string.IsNullOrEmpty(assemblyName)
                ? Assembly.GetEntryAssembly()
                : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (assembly == null)
                return null;
            return _managers.GetOrAdd(assembly.GetName().Name + ":" + dictionary, _ =>
            {
                var suffix = "." + dictionary + ".resources";
                var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
                return resourceName == null ? null : new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
            });
        }
    }
}
