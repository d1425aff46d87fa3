// Stand-in for the package MaterialDesignThemes, which is not served here (a UI suite): the theme
// model (base theme, primary and secondary colours) and putting it into the application's brushes.
using System;
using System.Windows;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A colour and, when given, the colour to write on it.</summary>
    public struct ColorPair
    {
        public ColorPair(Color color, Color? foreground = null)
        {
            Color = color;
            ForegroundColor = foreground;
        }

        public Color Color { get; set; }
        public Color? ForegroundColor { get; set; }

        /// <summary>The foreground given, else black or white by the colour's brightness.</summary>
        public Color GetForegroundColor() => ForegroundColor ?? ColorMath.ContrastingForeground(Color);

        public static implicit operator ColorPair(Color color) => new ColorPair(color);
    }

    /// <summary>The light or dark base colours.</summary>
    public interface IBaseTheme
    {
        /// <summary>
        /// There are only two base colours here; the library's base themes define many more, such
        /// as background, paper and body text.
        /// </summary>
        Color MaterialDesignSelection { get; }
        Color MaterialDesignSnackbarBackground { get; }
    }

    public class MaterialDesignLightTheme : IBaseTheme
    {
        public Color MaterialDesignSelection { get; } = Color.FromRgb(0xDE, 0xDE, 0xDE);
        public Color MaterialDesignSnackbarBackground { get; } = Color.FromRgb(0x75, 0x75, 0x75);
    }

    public class MaterialDesignDarkTheme : IBaseTheme
    {
        public Color MaterialDesignSelection { get; } = Color.FromRgb(0x75, 0x75, 0x75);
        public Color MaterialDesignSnackbarBackground { get; } = Color.FromRgb(0xCD, 0xCD, 0xCD);
    }

    public interface ITheme
    {
        ColorPair PrimaryLight { get; set; }
        ColorPair PrimaryMid { get; set; }
        ColorPair PrimaryDark { get; set; }
        ColorPair SecondaryMid { get; set; }
        Color Selection { get; set; }
        Color SnackbarBackground { get; set; }
    }

    public class Theme : ITheme
    {
        public static IBaseTheme Light { get; } = new MaterialDesignLightTheme();
        public static IBaseTheme Dark { get; } = new MaterialDesignDarkTheme();

        public ColorPair PrimaryLight { get; set; }
        public ColorPair PrimaryMid { get; set; }
        public ColorPair PrimaryDark { get; set; }
        public ColorPair SecondaryMid { get; set; }
        public Color Selection { get; set; }
        public Color SnackbarBackground { get; set; }

        public static Theme Create(IBaseTheme baseTheme, Color primary, Color accent)
        {
            if (baseTheme == null)
                throw new ArgumentNullException(nameof(baseTheme));
            var theme = new Theme();
            theme.SetBaseTheme(baseTheme);
            theme.SetPrimaryColor(primary);
            theme.SetSecondaryColor(accent);
            return theme;
        }
    }

    public static class ThemeExtensions
    {
        public static void SetBaseTheme(this ITheme theme, IBaseTheme baseTheme)
        {
            theme.Selection = baseTheme.MaterialDesignSelection;
            theme.SnackbarBackground = baseTheme.MaterialDesignSnackbarBackground;
        }

        /// <summary>Mid is the colour itself, light and dark are it lightened and darkened.</summary>
        public static void SetPrimaryColor(this ITheme theme, Color primaryColor)
        {
            // Light and dark here are a fixed 25% blend of each channel towards white or black, so
            // a channel of 100 becomes 139 (100 + 155 × 0.25, rounded) for light and 75 for dark;
            // the library uses its own lightening and darkening, so its shades differ.
            theme.PrimaryLight = ColorMath.Shift(primaryColor, 0.25);
            theme.PrimaryMid = primaryColor;
            theme.PrimaryDark = ColorMath.Shift(primaryColor, -0.25);
        }

        public static void SetSecondaryColor(this ITheme theme, Color accentColor)
        {
            // Only SecondaryMid exists in this stub; the library's themes also derive
            // SecondaryLight and SecondaryDark from the accent colour.
            theme.SecondaryMid = accentColor;
        }
    }

    /// <summary>Puts a theme into a resource dictionary's brushes and reads it back.</summary>
    public static class ResourceDictionaryExtensions
    {
        private const string ThemeKey = "MaterialDesignThemes.Wpf.Theme";

        public static void SetTheme(this ResourceDictionary resourceDictionary, ITheme theme)
        {
            SetBrush(resourceDictionary, "PrimaryHueLightBrush", theme.PrimaryLight.Color);
            SetBrush(resourceDictionary, "PrimaryHueLightForegroundBrush", theme.PrimaryLight.GetForegroundColor());
            SetBrush(resourceDictionary, "PrimaryHueMidBrush", theme.PrimaryMid.Color);
            SetBrush(resourceDictionary, "PrimaryHueMidForegroundBrush", theme.PrimaryMid.GetForegroundColor());
            SetBrush(resourceDictionary, "PrimaryHueDarkBrush", theme.PrimaryDark.Color);
            SetBrush(resourceDictionary, "PrimaryHueDarkForegroundBrush", theme.PrimaryDark.GetForegroundColor());
            SetBrush(resourceDictionary, "SecondaryHueMidBrush", theme.SecondaryMid.Color);
            SetBrush(resourceDictionary, "SecondaryHueMidForegroundBrush", theme.SecondaryMid.GetForegroundColor());
            SetBrush(resourceDictionary, "MaterialDesignSelection", theme.Selection);
            SetBrush(resourceDictionary, "MaterialDesignSnackbarBackground", theme.SnackbarBackground);
            resourceDictionary[ThemeKey] = Copy(theme);
        }

        /// <summary>The theme last set on the dictionary (a copy, so changes to it need SetTheme).</summary>
        public static ITheme GetTheme(this ResourceDictionary resourceDictionary)
        {
            if (resourceDictionary.Contains(ThemeKey) && resourceDictionary[ThemeKey] is ITheme theme)
                return Copy(theme);
            throw new InvalidOperationException("No theme has been set on the resources.");
        }

        private static Theme Copy(ITheme theme) => new Theme
        {
            PrimaryLight = theme.PrimaryLight, PrimaryMid = theme.PrimaryMid, PrimaryDark = theme.PrimaryDark,
            SecondaryMid = theme.SecondaryMid, Selection = theme.Selection, SnackbarBackground = theme.SnackbarBackground
        };

        private static void SetBrush(ResourceDictionary dictionary, string key, Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            dictionary[key] = brush;
        }
    }

    /// <summary>Reads and changes the application's theme.</summary>
    public class PaletteHelper
    {
        public virtual ITheme GetTheme()
        {
            if (Application.Current == null)
                throw new InvalidOperationException("Cannot get theme outside of a WPF application.");
            return Application.Current.Resources.GetTheme();
        }

        public virtual void SetTheme(ITheme theme)
        {
            if (theme == null)
                throw new ArgumentNullException(nameof(theme));
            if (Application.Current == null)
                throw new InvalidOperationException("Cannot set theme outside of a WPF application.");
            Application.Current.Resources.SetTheme(theme);
        }
    }

    internal static class ColorMath
    {
        public static Color ContrastingForeground(Color color)
        {
            var luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            return luminance > 0.6 ? Color.FromArgb(0xDD, 0, 0, 0) : Colors.White;
        }

        /// <summary>Moves each channel towards white (amount &gt; 0) or black (amount &lt; 0).</summary>
        public static Color Shift(Color color, double amount)
        {
            byte Channel(byte c) => (byte)Math.Round(amount >= 0 ? c + (255 - c) * amount : c * (1 + amount));
            return Color.FromArgb(color.A, Channel(color.R), Channel(color.G), Channel(color.B));
        }
    }
}
