/*
 * Immutable ARGB colour value that converts to and from System.Drawing and WPF colours. It renders
 * as an HTML hex string without alpha and compares all four channels for equality.
 */
using System;

namespace Calvobex.GoogleMap.DisplaySettings
{
    /// <summary>
    /// An ARGB colour of the display settings.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public Color(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b;
        }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color(a, r, g, b);

        /// <summary>
        /// Keeps the colour's RGB and replaces only alpha. For example, From(128, Red) gives A 128,
        /// R 255, G 0, B 0.
        /// </summary>
        public static Color From(byte alpha, Color color) => new Color(alpha, color.R, color.G, color.B);

        public static Color ConvertFrom(System.Windows.Media.Color color) => new Color(color.A, color.R, color.G, color.B);

        public static Color ConvertFrom(System.Drawing.Color color) => new Color(color.A, color.R, color.G, color.B);

        /// <summary>
        /// The bytes widen to int for FromArgb, so every channel is within 0 to 255 and the call
        /// can't reject them.
        /// </summary>
        public static System.Drawing.Color ConvertToDrawingColor(Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

        /// <summary>
        /// Alpha is dropped, so colours that differ only in alpha give the same string. For
        /// example, A 128, R 255, G 165, B 0 gives #FFA500.
        /// </summary>
        public string ToHtmlHex() => "#" + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");

        /// <summary>
        /// Each of these getters builds a new value from the System.Drawing colour on every access.
        /// </summary>
        public static Color Transparent => ConvertFrom(System.Drawing.Color.Transparent);
        public static Color Black => ConvertFrom(System.Drawing.Color.Black);
        public static Color White => ConvertFrom(System.Drawing.Color.White);
        public static Color Red => ConvertFrom(System.Drawing.Color.Red);
        public static Color Green => ConvertFrom(System.Drawing.Color.Green);
        public static Color Blue => ConvertFrom(System.Drawing.Color.Blue);
        public static Color Yellow => ConvertFrom(System.Drawing.Color.Yellow);
        public static Color Orange => ConvertFrom(System.Drawing.Color.Orange);
        public static Color Purple => ConvertFrom(System.Drawing.Color.Purple);
        public static Color Gray => ConvertFrom(System.Drawing.Color.Gray);
        public static Color LightGray => ConvertFrom(System.Drawing.Color.LightGray);
        public static Color LightBlue => ConvertFrom(System.Drawing.Color.LightBlue);
        public static Color LightGreen => ConvertFrom(System.Drawing.Color.LightGreen);
        public static Color LightCyan => ConvertFrom(System.Drawing.Color.LightCyan);

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        /// <summary>
        /// Packs the four bytes into one int, so distinct colours get distinct hashes. An alpha of
        /// 128 or more sets the sign bit and makes the hash negative.
        /// </summary>
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);
    }
}
