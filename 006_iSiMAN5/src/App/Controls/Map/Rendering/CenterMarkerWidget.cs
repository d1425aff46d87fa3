/*
 * Holds the values the centre marker renderer reads: colour, opacity, size in pixels, and SVG path
 * data. The alignment, margins and envelope properties are not used by that renderer, and touches
 * are never handled.
 */
using iSiMAN5.App.Extensions;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class CenterMarkerWidget : IWidget {
        public bool Enabled { get; set; } = true;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public float MarginX { get; set; }
        public float MarginY { get; set; }
        public BoundingBox Envelope { get; set; }
        public Color Color { get; set; }
        public int Size { get; set; }
        public string SvgPath { get; set; }
        public float Opacity { get; set; }
        public bool HandleWidgetTouched(INavigator navigator, Point position) => false;
    }
}
