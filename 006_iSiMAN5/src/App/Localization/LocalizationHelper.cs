/*
 * The app's texts by key, from the translation table (DataTableLocalizationProvider) in the current
 * culture. Init loads localization.xml from the data folder (taking the copy shipped with the program
 * when that one is newer), makes the table WPFLocalizeExtension's provider and follows the culture of
 * the settings. Localize sets a property of an object to a text and sets it again whenever the
 * culture or the table changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using WPFLocalizeExtension.Engine;

namespace iSiMAN5.App.Localization
{
    public static class LocalizationHelper
    {
        private static readonly List<Action> _localized = new List<Action>();
        private static CultureInfo _culture;

        public static DataTableLocalizationProvider Provider { get; private set; }

        /// <summary>Raised when the table was reset or replaced.</summary>
        public static event EventHandler ProviderReset;

        private static CultureInfo Culture => _culture ?? CultureInfo.CurrentUICulture;

        public static void Init()
        {
            string file = Path.Combine(Program.DataDir, Program.Constants.LOCALIZATION_FILENAME);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program.Constants.LOCALIZATION_FILENAME);
            if (File.Exists(shipped) && (!File.Exists(file) || new DataTableLocalizationProvider(shipped).LastChangeDate > new DataTableLocalizationProvider(file).LastChangeDate))
                File.Copy(shipped, file, true);
            SetProvider(new DataTableLocalizationProvider(file));

            LocalizeDictionary.Instance.DefaultProvider = Provider;
            LocalizeDictionary.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(LocalizeDictionary.Culture))
                {
                    _culture = LocalizeDictionary.Instance.Culture;
                    Refresh();
                }
            };
            LocalizeDictionary.Instance.Culture = Program.Settings.Culture;
            Program.Settings.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Settings.Culture))
                    LocalizeDictionary.Instance.Culture = Program.Settings.Culture;
            };
        }

        private static void SetProvider(DataTableLocalizationProvider provider)
        {
            Provider = provider;
            provider.ProviderChanged += (o, e) =>
            {
                Refresh();
                ProviderReset?.Invoke(Provider, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Takes the texts of the given table when they are newer than the current ones and saves them
        /// in place of the current file. Returns whether the texts were taken.
        /// </summary>
        public static bool UpdateProvider(DataTableLocalizationProvider provider)
        {
            if (Provider == null)
            {
                SetProvider(provider);
                return true;
            }
            if (provider.LastChangeDate <= Provider.LastChangeDate)
                return false;
            if (Provider.FilePath != null)
                provider.Save(Provider.FilePath);
            Provider.ReplaceWith(provider);
            return true;
        }

        public static bool UpdateProvider(Stream stream)
        {
            return UpdateProvider(new DataTableLocalizationProvider(stream));
        }

        /// <summary>The text of the key; the key itself when there is none.</summary>
        public static string GetLocalized(this string key)
        {
            return GetLocalized(key, true);
        }

        /// <summary>The text of the key; when there is none, the key itself or, without returnKey, null.
        /// With firstCharUpper the first letter is made upper case.</summary>
        public static string GetLocalized(this string key, bool returnKey = true, bool firstCharUpper = false)
        {
            string text = Provider?.GetText(key, Culture) ?? (returnKey ? key : null);
            return firstCharUpper && !string.IsNullOrEmpty(text) ? char.ToUpper(text[0], Culture) + text.Substring(1) : text;
        }

        /// <summary>The text of the key with the arguments put into its {0}, {1}… places.</summary>
        public static string GetLocalized(this string key, params object[] formatArgs)
        {
            string text = GetLocalized(key, true);
            return formatArgs == null || formatArgs.Length == 0 ? text : string.Format(text, formatArgs);
        }

        /// <summary>
        /// Sets the property (Title, else Text, when not named) of the object to the text of the key
        /// (vm), with formatArgs put in, now and whenever the culture or the texts change.
        /// </summary>
        public static T Localize<T>(this T target, string vm, string viewModelProperty = null, params object[] formatArgs)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(viewModelProperty ?? "Title") ?? (viewModelProperty == null ? type.GetProperty("Text") : null);
            if (property == null)
                throw new ArgumentException($"{type.Name} has no property {viewModelProperty ?? "Title"}.", nameof(viewModelProperty));

            var reference = new WeakReference(target);
            Action apply = null;
            apply = () =>
            {
                object t = reference.Target;
                if (t == null)
                    lock (_localized) _localized.Remove(apply);
                else
                    property.SetValue(t, GetLocalized(vm, formatArgs));
            };
            apply();
            lock (_localized)
                _localized.Add(apply);
            return target;
        }

        private static void Refresh()
        {
            Action[] actions;
            lock (_localized)
                actions = _localized.ToArray();
            foreach (Action action in actions)
                action();
        }
    }
}
