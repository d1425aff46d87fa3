// Stand-in for package Mapsui 2.x (Mapsui.Widgets, .Zoom, .ScaleBar): widget settings, hit envelopes and the
// scale bar arithmetic; drawing is left to the renderers. The served Mapsui 5 has no net48 build.
using System;
using Mapsui.Geometries;
using Mapsui.Styles;

namespace Mapsui.Widgets
{
    public enum HorizontalAlignment { Left, Center, Right, Position, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Position, Stretch }
    public enum Alignment { Left, Center, Right }

    public interface IWidget
    {
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        float MarginX { get; set; }
        float MarginY { get; set; }
        BoundingBox Envelope { get; set; }
        bool HandleWidgetTouched(INavigator navigator, Point position);
        bool Enabled { get; set; }
    }

    public abstract class Widget : IWidget
    {
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Bottom;
        public float MarginX { get; set; } = 2;
        public float MarginY { get; set; } = 2;
        public BoundingBox Envelope { get; set; }
        public bool Enabled { get; set; } = true;
        public abstract bool HandleWidgetTouched(INavigator navigator, Point position);

        public float CalculatePositionX(float left, float right, float width)
        {
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left: return MarginX;
                case HorizontalAlignment.Center: return (right - left - width) / 2;
                default: return right - left - width - MarginX;
            }
        }

        public float CalculatePositionY(float top, float bottom, float height)
        {
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Top: return MarginY;
                case VerticalAlignment.Center: return (bottom - top - height) / 2;
                default: return bottom - top - height - MarginY;
            }
        }
    }

    public class TextBox : Widget
    {
        public string Text { get; set; } = "";
        public int PaddingX { get; set; } = 3;
        public int PaddingY { get; set; } = 1;
        public float CornerRadius { get; set; } = 8;
        public Color BackColor { get; set; } = new Color(255, 255, 255, 128);
        public Color TextColor { get; set; } = new Color(0, 0, 0);
        public override bool HandleWidgetTouched(INavigator navigator, Point position) => false;
    }

    public class Hyperlink : TextBox
    {
        public string Url { get; set; }
        public event EventHandler<HyperlinkWidgetArguments> Touched;

        public override bool HandleWidgetTouched(INavigator navigator, Point position)
        {
            var args = new HyperlinkWidgetArguments();
            Touched?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class HyperlinkWidgetArguments { public bool Handled { get; set; } }
}

namespace Mapsui.Widgets.Zoom
{
    public enum Orientation { Vertical, Horizontal }

    /// <summary>Plus/minus buttons: a touch in the upper (left) half zooms in, in the other half zooms out.</summary>
    public class ZoomInOutWidget : Widget
    {
        public float Size { get; set; } = 40;
        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public Color StrokeColor { get; set; } = new Color(192, 192, 192);
        public Color TextColor { get; set; } = new Color(192, 192, 192);
        public Color BackColor { get; set; } = new Color(224, 224, 224);
        public float Opacity { get; set; } = 0.8f;

        public override bool HandleWidgetTouched(INavigator navigator, Point position)
        {
            if (Envelope == null) return false;
            var first = Orientation == Orientation.Vertical ? position.Y < Envelope.MinY + Envelope.Height / 2 : position.X < Envelope.MinX + Envelope.Width / 2;
            if (first) navigator.ZoomIn();
            else navigator.ZoomOut();
            return true;
        }
    }
}

namespace Mapsui.Widgets.ScaleBar
{
    public enum ScaleBarMode { Single, Both }

    /// <summary>Computes the bar length and label for the viewport's ground resolution (metric; both bars metric).</summary>
    public class ScaleBarWidget : TextBox
    {
        private readonly Map _map;

        public ScaleBarWidget() { HorizontalAlignment = HorizontalAlignment.Left; VerticalAlignment = VerticalAlignment.Bottom; }
        public ScaleBarWidget(Map map) : this() { _map = map; }

        public float MaxWidth { get; set; } = 100;
        public float Height => 40;
        public Alignment TextAlignment { get; set; } = Alignment.Left;
        public ScaleBarMode ScaleBarMode { get; set; } = ScaleBarMode.Single;
        public Color TextColor2 { get; set; } = new Color(0, 0, 0);
        public Color Halo { get; set; } = new Color(255, 255, 255);
        public float StrokeWidth { get; set; } = 2;
        public Font Font { get; set; } = new Font { FontFamily = "Arial", Size = 10 };

        public (float scaleBarLength1, string scaleBarText1, float scaleBarLength2, string scaleBarText2) GetScaleBarLengthAndText(IReadOnlyViewport viewport)
        {
            if (viewport == null || viewport.Resolution <= 0) return (0, null, 0, null);
            var groundResolution = viewport.Resolution;
            if (_map?.Transformation != null && !string.IsNullOrEmpty(_map.CRS) && viewport.Center != null)
            {
                if (_map.Transformation.Transform(_map.CRS, "EPSG:4326", viewport.Center.Clone()) is Point lonLat)
                    groundResolution *= Math.Cos(lonLat.Y / 180.0 * Math.PI);
            }
            var (length, text) = Nice(groundResolution);
            // In Both mode the second bar and its label are the same as the first, whereas
            // Mapsui's ScaleBarWidget works out its second bar with a separate secondary unit
            // converter, which is imperial by default.
            return ScaleBarMode == ScaleBarMode.Both ? (length, text, length, text) : (length, text, 0, null);
        }

        /// <summary>The longest 1/2/5·10^n metres that fit MaxWidth pixels.</summary>
        private (float, string) Nice(double metresPerPixel)
        {
            var maxMetres = MaxWidth * metresPerPixel;
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(maxMetres)));
            var metres = magnitude;
            foreach (var step in new[] { 5.0, 2.0, 1.0 })
                if (step * magnitude <= maxMetres) { metres = step * magnitude; break; }
            var text = metres >= 1000 ? (metres / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) + " km"
                : metres.ToString(System.Globalization.CultureInfo.InvariantCulture) + " m";
            return ((float)(metres / metresPerPixel), text);
        }
    }
}
