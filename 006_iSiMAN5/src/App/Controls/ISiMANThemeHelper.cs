/*
 * Applies the Material Design theme from the program settings and keeps a set of extra named
 * brushes in the application resources in step with it, so controls that read those keys follow
 * base, primary and accent changes. InitTheme builds the whole theme from settings. The Set
 * methods change the current theme and refresh only the brush groups that depend on the changed
 * part. ReplaceEntry walks the resources and their merged dictionaries and records every
 * replacement in _entries, which GetEntry checks first. WarningValidationResult is a
 * ValidationResult subtype that adds nothing beyond its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls
{
    internal class ISiMANThemeHelper : PaletteHelper
    {
        public void InitTheme()
        {
            // Needs Program.Settings loaded; all three brush groups are written because the whole
            // theme is new.
            IBaseTheme baseTheme = Program.Settings.ThemeDark ? new MaterialDesignDarkTheme() : new MaterialDesignLightTheme();

            var theme = Theme.Create(baseTheme, Program.Settings.PrimaryColor, Program.Settings.AccentColor);
            Application.Current.Resources.SetTheme(theme);
            ReplaceCustomBaseEntries(theme);
            ReplaceCustomPrimaryEntries(theme);
            ReplaceCustomAccentEntries(theme);
        }

        public void SetBaseTheme(bool dark)
        {
            var theme = GetTheme();
            if (theme != null)
            {
                // Base and primary brush groups are rewritten; accent brushes keep their values.
                theme.SetBaseTheme(dark ? Theme.Dark : Theme.Light);
                SetTheme(theme);
                ReplaceCustomBaseEntries(theme);
                ReplaceCustomPrimaryEntries(theme);
            }
        }

        public void SetPrimaryColor(Color primaryColor)
        {
            var theme = GetTheme();
            if (theme != null)
            {
                // Only this setter raises PrimaryColorChanged. In all three Set methods, a null
                // theme from GetTheme means nothing changes.
                theme.SetPrimaryColor(primaryColor);
                SetTheme(theme);
                ReplaceCustomPrimaryEntries(theme);
                OnPrimaryColorChanged();
            }
        }

        public void SetAccentColor(Color accentColor)
        {
            var theme = GetTheme();
            if (theme != null)
            {
                theme.SetSecondaryColor(accentColor);
                SetTheme(theme);
                ReplaceCustomAccentEntries(theme);
            }
        }

        /// <summary>
        /// Holds the last value written for each key. For a key whose brush was animated in place,
        /// this is the new brush object, not the one still stored in the resources.
        /// </summary>
        private readonly Dictionary<object, object> _entries = new Dictionary<object, object>();
        /// <summary>
        /// Returns null instead of throwing when the key is found neither here nor in the
        /// application resources, since FindResource throws for a missing key.
        /// </summary>
        public object GetEntry(object entryName)
        {
            try
            {
                if (_entries.ContainsKey(entryName))
                    return _entries[entryName];
                return Application.Current.FindResource(entryName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ReplaceCustomBaseEntries(ITheme theme)
        {
            // The opacities give the lighter variants: SelectionLight is the selection colour at
            // 25%, and the snackbar background is drawn at 70%.
            ReplaceEntry("Selection", new SolidColorBrush() { Color = theme.Selection });
            ReplaceEntry("SelectionLight", new SolidColorBrush() { Color = theme.Selection, Opacity = 0.25 });
            ReplaceEntry("SnackbarBackground", new SolidColorBrush() { Color = theme.SnackbarBackground, Opacity = 0.7 });
        }
        private void ReplaceCustomPrimaryEntries(ITheme theme)
        {
            ReplaceEntry("HighlightBrush", new SolidColorBrush(theme.PrimaryDark.Color));
            ReplaceEntry("AccentBaseColorBrush", new SolidColorBrush(theme.PrimaryDark.Color.Lighten(0.1)));
            ReplaceEntry("AccentColorBrush", new SolidColorBrush(theme.PrimaryMid.Color));
            ReplaceEntry("AccentColorBrush2", new SolidColorBrush(theme.PrimaryMid.Color.Lighten(0.1)));
            ReplaceEntry("AccentColorBrush3", new SolidColorBrush(theme.PrimaryLight.Color));
            // The numbered light variants step by 0.1: AccentColorBrush3 to 6 use PrimaryLight
            // lightened by 0, 0.1, 0.2 and 0.3.
            ReplaceEntry("AccentColorBrush4", new SolidColorBrush(theme.PrimaryLight.Color.Lighten(0.1)));
            ReplaceEntry("AccentColorBrush5", new SolidColorBrush(theme.PrimaryLight.Color.Lighten(0.2)));
            ReplaceEntry("AccentColorBrush6", new SolidColorBrush(theme.PrimaryLight.Color.Lighten(0.3)));
            ReplaceEntry("WindowTitleColorBrush", new SolidColorBrush(theme.PrimaryDark.Color.Lighten(0.1)));
            ReplaceEntry("WindowTitleForegroundBrush", new SolidColorBrush(theme.PrimaryDark.GetForegroundColor()));
            ReplaceEntry("AccentSelectedColorBrush", new SolidColorBrush(theme.PrimaryDark.GetForegroundColor()));
            ReplaceEntry("AccentColorBrush2Foreground", new SolidColorBrush(theme.PrimaryDark.GetForegroundColor()));
            ReplaceEntry("AccentColorBrush5Foreground", new SolidColorBrush(theme.PrimaryLight.GetForegroundColor()));
            ReplaceEntry("PrimaryHueMidForegroundBrush", new SolidColorBrush(theme.PrimaryDark.GetForegroundColor()));
            // Horizontal gradient running from the dark primary at the right edge to the light
            // primary at the left edge.
            ReplaceEntry("ProgressBrush", new LinearGradientBrush(theme.PrimaryDark.Color, theme.PrimaryLight.Color, new Point(1.002, 0.5), new Point(0.001, 0.5)));

            ReplaceEntry("MahApps.Metro.Brushes.ToggleSwitchButton.OnSwitchBrush.Win10", new SolidColorBrush(theme.PrimaryMid.Color));
            ReplaceEntry("MahApps.Metro.Brushes.ToggleSwitchButton.OnSwitchMouseOverBrush.Win10", new SolidColorBrush(theme.PrimaryMid.Color));
            ReplaceEntry("MahApps.Metro.Brushes.ToggleSwitchButton.ThumbIndicatorCheckedBrush.Win10", new SolidColorBrush(theme.PrimaryMid.GetForegroundColor()));
        }

        private void ReplaceCustomAccentEntries(ITheme theme)
        {
            ReplaceEntry("SecondaryAccentBrush", new SolidColorBrush(theme.SecondaryMid.Color));
            ReplaceEntry("SecondaryAccentForegroundBrush", new SolidColorBrush(theme.SecondaryMid.GetForegroundColor()));
        }

        /// <summary>
        /// The recursion visits every merged dictionary, so a key defined in several dictionaries
        /// is updated in all of them. A key absent everywhere changes nothing, not even _entries.
        /// </summary>
        private void ReplaceEntry(object entryName, object newValue, ResourceDictionary parentDictionary = null)
        {
            if(parentDictionary == null)
                parentDictionary = Application.Current.Resources;

            if (parentDictionary.Contains(entryName))
            {
                var brush = parentDictionary[entryName] as SolidColorBrush;
                // An unfrozen SolidColorBrush is kept and its colour is animated over 300 ms to
                // the new colour, so bindings holding that brush object see the change. Frozen
                // brushes and other types are replaced outright, and a new SolidColorBrush is
                // frozen first, so on the next change that key is replaced again rather than
                // animated.
                if (brush != null && !brush.IsFrozen)
                {
                    ColorAnimation colorAnimation = new ColorAnimation
                    {
                        From = ((SolidColorBrush) parentDictionary[entryName]).Color,
                        To = ((SolidColorBrush) newValue).Color,
                        Duration = new Duration(TimeSpan.FromMilliseconds(300))
                    };

                    brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
                }
                else
                {
                    var colorBrush = newValue as SolidColorBrush;
                    if (colorBrush != null)
                        colorBrush.Freeze();
                    parentDictionary[entryName] = newValue;
                }

                // Recorded whichever of the two paths was taken.
                _entries[entryName] = newValue;
            }

            foreach (ResourceDictionary combinedDictionary in parentDictionary.MergedDictionaries)
            {
                ReplaceEntry(entryName, newValue, combinedDictionary);
            }
        }

        public event EventHandler PrimaryColorChanged;
        private void OnPrimaryColorChanged()
        {
            PrimaryColorChanged?.Invoke(null, new EventArgs());
        }
    }

    internal class WarningValidationResult : System.ComponentModel.DataAnnotations.ValidationResult
    {
        public WarningValidationResult(string errorMessage, IEnumerable<string> memberNames) : base(errorMessage, memberNames)
        {
        }
    }
}
