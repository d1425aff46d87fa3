// Stand-in for package Mapsui 2.x (Mapsui.Styles): style value types; the served Mapsui 5 has no net48 build.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mapsui.Styles
{
    public class Color
    {
        public Color() : this(0, 0, 0) { }
        public Color(int red, int green, int blue, int alpha = 255) { R = red; G = green; B = blue; A = alpha; }
        public Color(Color color) : this(color.R, color.G, color.B, color.A) { }

        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }

        public static Color FromArgb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Transparent => new Color(255, 255, 255, 0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Orange => new Color(255, 165, 0);

        public override bool Equals(object obj) => obj is Color c && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R << 24) ^ (G << 16) ^ (B << 8) ^ A;
        public static bool operator ==(Color a, Color b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Color a, Color b) => !(a == b);
    }

    public enum FillStyle
    {
        Solid, Hollow, Dotted, Cross, DiagonalCross, BackwardDiagonal, ForwardDiagonal, Horizontal, Vertical,
        Bitmap, BitmapRotated, Svg
    }

    public enum PenStyle
    {
        Solid, Dash, Dot, DashDot, DashDotDot, UserDefined, LongDash, LongDashDot, ShortDash, ShortDashDot, ShortDashDotDot, ShortDot
    }

    public enum PenStrokeCap { Butt, Round, Square }

    public class Brush
    {
        public Brush() { }
        public Brush(Color color) { Color = color; }
        public Brush(Brush brush) { Color = brush.Color; Background = brush.Background; FillStyle = brush.FillStyle; BitmapId = brush.BitmapId; }
        public Color Color { get; set; }
        public Color Background { get; set; }
        public int BitmapId { get; set; } = -1;
        public FillStyle FillStyle { get; set; } = FillStyle.Solid;
    }

    public class Pen
    {
        public Pen() { }
        public Pen(Color color, double width = 1) { Color = color; Width = width; }
        public Color Color { get; set; }
        public double Width { get; set; } = 1;
        public PenStyle PenStyle { get; set; } = PenStyle.Solid;
        public PenStrokeCap PenStrokeCap { get; set; } = PenStrokeCap.Butt;
        public float[] DashArray { get; set; }
    }

    public class Font
    {
        public Font() { }
        public Font(Font font) { FontFamily = font.FontFamily; Size = font.Size; Bold = font.Bold; Italic = font.Italic; }
        public string FontFamily { get; set; } = "Arial";
        public double Size { get; set; } = 10;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
    }

    public class Offset
    {
        public Offset() { }
        public Offset(double x, double y, bool isRelative = false) { X = x; Y = y; IsRelative = isRelative; }
        public Offset(Offset offset) : this(offset.X, offset.Y, offset.IsRelative) { }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsRelative { get; set; }
    }

    public interface IStyle
    {
        double MinVisible { get; set; }
        double MaxVisible { get; set; }
        bool Enabled { get; set; }
        float Opacity { get; set; }
    }

    public class Style : IStyle
    {
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public bool Enabled { get; set; } = true;
        public float Opacity { get; set; } = 1f;
    }

    public class VectorStyle : Style
    {
        public Pen Line { get; set; } = new Pen(Color.Gray);
        public Pen Outline { get; set; } = new Pen(Color.Gray);
        public Brush Fill { get; set; } = new Brush(Color.White);
    }

    public enum SymbolType { Ellipse, Rectangle, Triangle, Image, Svg }
    public enum UnitType { Pixel, WorldUnit }

    public class SymbolStyle : VectorStyle
    {
        public static double DefaultWidth { get; set; } = 32;
        public static double DefaultHeight { get; set; } = 32;
        public int BitmapId { get; set; } = -1;
        public double SymbolScale { get; set; } = 1.0;
        public Offset SymbolOffset { get; set; } = new Offset();
        public double SymbolRotation { get; set; }
        public bool RotateWithMap { get; set; }
        public SymbolType SymbolType { get; set; }
        public UnitType UnitType { get; set; }
    }

    public class LabelStyle : Style
    {
        public enum HorizontalAlignmentEnum { Left, Center, Right }
        public enum VerticalAlignmentEnum { Bottom, Center, Top }
        public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

        public Font Font { get; set; } = new Font { FontFamily = "Verdana", Size = 12 };
        public Offset Offset { get; set; } = new Offset();
        public Pen Halo { get; set; } = new Pen { Color = Color.White, Width = 5 };
        public Brush BackColor { get; set; } = new Brush { Color = Color.White };
        public Color ForeColor { get; set; } = Color.Black;
        public HorizontalAlignmentEnum HorizontalAlignment { get; set; } = HorizontalAlignmentEnum.Center;
        public VerticalAlignmentEnum VerticalAlignment { get; set; } = VerticalAlignmentEnum.Center;
        public double MaxWidth { get; set; }
        public LineBreakMode WordWrap { get; set; } = LineBreakMode.NoWrap;
        public double LineHeight { get; set; } = 1.0;
        public bool CollisionDetection { get; set; }
        public string Text { get; set; }
        public string LabelColumn { get; set; }
        public Func<Providers.IFeature, string> LabelMethod { get; set; }

        /// <summary>Text from LabelMethod, else from the LabelColumn field, else the fixed Text.</summary>
        public string GetLabelText(Providers.IFeature feature)
        {
            if (LabelMethod != null) return LabelMethod(feature);
            if (!string.IsNullOrEmpty(LabelColumn)) return feature[LabelColumn]?.ToString();
            return Text;
        }
    }

    public class StyleCollection : Style, IEnumerable<IStyle>
    {
        public List<IStyle> Styles { get; } = new List<IStyle>();
        public void Add(IStyle style) => Styles.Add(style);
        public IEnumerator<IStyle> GetEnumerator() => Styles.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Registered bitmaps (streams or SVG text) addressed by id.</summary>
    public class BitmapRegistry
    {
        private readonly Dictionary<int, object> _register = new Dictionary<int, object>();
        private int _counter;
        public static BitmapRegistry Instance { get; } = new BitmapRegistry();
        public int Register(object bitmapData) { _register[_counter] = bitmapData; return _counter++; }
        public object Get(int id) => _register[id];
        public void Set(int id, object bitmapData) => _register[id] = bitmapData;
        public object Unregister(int id) { _register.TryGetValue(id, out var o); _register.Remove(id); return o; }
    }
}

namespace Mapsui.Styles.Thematics
{
    public interface IThemeStyle : IStyle
    {
        IStyle GetStyle(Providers.IFeature feature);
    }

    /// <summary>Picks a style per feature through the given method.</summary>
    public class ThemeStyle : Style, IThemeStyle
    {
        private readonly Func<Providers.IFeature, IStyle> _method;
        public ThemeStyle(Func<Providers.IFeature, IStyle> method) { _method = method; }
        public IStyle GetStyle(Providers.IFeature feature) => _method(feature);
    }
}
