// Stand-in for the package WPFLocalizeExtension, which is not served here: the dictionary that
// holds the current culture and the provider, and tells listeners when either changes.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : DependencyObject, INotifyPropertyChanged
    {
        private static readonly object SyncRoot = new object();
        private static LocalizeDictionary _instance;

        private CultureInfo _culture;
        private ILocalizationProvider _defaultProvider;

        private LocalizeDictionary()
        {
            SetCurrentThreadCulture = true;
        }

        public static LocalizeDictionary Instance
        {
            get
            {
                if (_instance == null)
                    lock (SyncRoot)
                        if (_instance == null)
                            _instance = new LocalizeDictionary();
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Whether setting Culture also sets the UI thread's culture and UI culture.</summary>
        public bool SetCurrentThreadCulture { get; set; }

        /// <summary>The culture texts are taken in; setting it tells listeners.</summary>
        public CultureInfo Culture
        {
            get => _culture ?? CultureInfo.CurrentUICulture;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (Equals(_culture, value))
                    return;
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = SpecificCulture;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(SpecificCulture));
            }
        }

        /// <summary>The culture as a specific one (for formatting).</summary>
        public CultureInfo SpecificCulture
        {
            get
            {
                var culture = Culture;
                if (!culture.IsNeutralCulture)
                    return culture;
                try
                {
                    return CultureInfo.CreateSpecificCulture(culture.Name);
                }
                catch (ArgumentException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        /// <summary>The provider asked for texts; the .resx provider until set.</summary>
        public ILocalizationProvider DefaultProvider
        {
            get => _defaultProvider ?? (_defaultProvider = ResxLocalizationProvider.Instance);
            set
            {
                if (ReferenceEquals(_defaultProvider, value))
                    return;
                _defaultProvider = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The value of the key in the given culture (the current one when null) from the default provider.</summary>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
            => DefaultProvider.GetLocalizedObject(key, target, culture ?? Culture);

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
