/*
 * Holds GPS marker drawing settings: the icon as a Skia path, its size and colour, and the
 * visibility range, enabled by default.
 */
using Mapsui.Styles;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Styles {
    internal class GpsMarkerStyle : IStyle {
        public bool Enabled { get; set; } = true;
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public float Opacity { get; set; }

        public SKPath IconPath { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
    }
}
