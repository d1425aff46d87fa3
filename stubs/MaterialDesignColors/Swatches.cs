// Stand-in for the package MaterialDesignColors, which is not served here: the Material Design
// palette swatches (500 hue and A100-A700 accents, from the public Material Design colour spec)
// that the settings offer, and the two recommended colours the settings default to.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace MaterialDesignColors
{
    /// <summary>A named colour with a readable foreground for it.</summary>
    public class Hue
    {
        public Hue(string name, Color color, Color foreground)
        {
            Name = name;
            Color = color;
            Foreground = foreground;
        }

        public string Name { get; }
        public Color Color { get; }
        public Color Foreground { get; }

        public override string ToString() => Name;
    }

    /// <summary>A palette: its primary hues and, when accented, its accent hues.</summary>
    public class Swatch
    {
        public Swatch(string name, IEnumerable<Hue> primaryHues, IEnumerable<Hue> accentHues)
        {
            Name = name;
            PrimaryHues = primaryHues.ToList();
            AccentHues = (accentHues ?? Enumerable.Empty<Hue>()).ToList();
            ExemplarHue = PrimaryHues.FirstOrDefault(h => h.Name.EndsWith("500")) ?? PrimaryHues.First();
        }

        public string Name { get; }
        public Hue ExemplarHue { get; }
        public Hue AccentExemplarHue => AccentHues.Count > 1 ? AccentHues[1] : AccentHues.FirstOrDefault();
        public IList<Hue> PrimaryHues { get; }
        public IList<Hue> AccentHues { get; }
        public bool IsAccented => AccentHues.Count > 0;

        public override string ToString() => Name;
    }

    public class SwatchesProvider
    {
        private static readonly (string Name, uint Primary, uint[] Accents)[] Palette =
        {
            ("Red", 0xF44336, new uint[] { 0xFF8A80, 0xFF5252, 0xFF1744, 0xD50000 }),
            ("Pink", 0xE91E63, new uint[] { 0xFF80AB, 0xFF4081, 0xF50057, 0xC51162 }),
            ("Purple", 0x9C27B0, new uint[] { 0xEA80FC, 0xE040FB, 0xD500F9, 0xAA00FF }),
            ("DeepPurple", 0x673AB7, new uint[] { 0xB388FF, 0x7C4DFF, 0x651FFF, 0x6200EA }),
            ("Indigo", 0x3F51B5, new uint[] { 0x8C9EFF, 0x536DFE, 0x3D5AFE, 0x304FFE }),
            ("Blue", 0x2196F3, new uint[] { 0x82B1FF, 0x448AFF, 0x2979FF, 0x2962FF }),
            ("LightBlue", 0x03A9F4, new uint[] { 0x80D8FF, 0x40C4FF, 0x00B0FF, 0x0091EA }),
            ("Cyan", 0x00BCD4, new uint[] { 0x84FFFF, 0x18FFFF, 0x00E5FF, 0x00B8D4 }),
            ("Teal", 0x009688, new uint[] { 0xA7FFEB, 0x64FFDA, 0x1DE9B6, 0x00BFA5 }),
            ("Green", 0x4CAF50, new uint[] { 0xB9F6CA, 0x69F0AE, 0x00E676, 0x00C853 }),
            ("LightGreen", 0x8BC34A, new uint[] { 0xCCFF90, 0xB2FF59, 0x76FF03, 0x64DD17 }),
            ("Lime", 0xCDDC39, new uint[] { 0xF4FF81, 0xEEFF41, 0xC6FF00, 0xAEEA00 }),
            ("Yellow", 0xFFEB3B, new uint[] { 0xFFFF8D, 0xFFFF00, 0xFFEA00, 0xFFD600 }),
            ("Amber", 0xFFC107, new uint[] { 0xFFE57F, 0xFFD740, 0xFFC400, 0xFFAB00 }),
            ("Orange", 0xFF9800, new uint[] { 0xFFD180, 0xFFAB40, 0xFF9100, 0xFF6D00 }),
            ("DeepOrange", 0xFF5722, new uint[] { 0xFF9E80, 0xFF6E40, 0xFF3D00, 0xDD2C00 }),
            ("Brown", 0x795548, new uint[0]),
            ("Grey", 0x9E9E9E, new uint[0]),
            ("BlueGrey", 0x607D8B, new uint[0]),
        };

        private static readonly string[] AccentNames = { "Accent100", "Accent200", "Accent400", "Accent700" };

        public SwatchesProvider()
        {
            // Each swatch is built with only its 500 hue as primary, whereas the library's
            // swatches list the whole 50 to 900 range, so here PrimaryHues has one entry and
            // ExemplarHue is that hue.
            Swatches = Palette.Select(p => new Swatch(p.Name,
                new[] { MakeHue(p.Name + "500", p.Primary) },
                p.Accents.Select((a, i) => MakeHue(p.Name + AccentNames[i], a)))).ToList();
        }

        public IEnumerable<Swatch> Swatches { get; }

        private static Hue MakeHue(string name, uint rgb)
        {
            var color = ToColor(rgb);
            // The foreground here comes from a luminance threshold on the colour; the library
            // takes each hue's foreground from its palette definitions, so a hue's black or white
            // foreground can differ from the library's.
            return new Hue(name, color, ColorMath.ContrastingForeground(color));
        }

        internal static Color ToColor(uint rgb) => Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    }

    internal static class ColorMath
    {
        /// <summary>Black or white, whichever reads better on the colour (by relative luminance).</summary>
        public static Color ContrastingForeground(Color color)
        {
            var luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            return luminance > 0.6 ? Color.FromArgb(0xDD, 0, 0, 0) : Colors.White;
        }
    }
}

namespace MaterialDesignColors
{
    /// <summary>The recommended colours, reached as Recommended.XSwatch.XNnn.</summary>
    public static class Recommended
    {
        public static class GreySwatch
        {
            public static Color Grey500 { get; } = SwatchesProvider.ToColor(0x9E9E9E);
        }

        public static class YellowSwatch
        {
            public static Color YellowA200 { get; } = SwatchesProvider.ToColor(0xFFFF00);
        }
    }
}
