/*
 * Carries the appearance of the scale text and the map it measures. By default the text is black
 * with a white halo, in Arial at size 10. Touches are never handled.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace iSiMAN5.App.Controls.Map.Rendering {
    using Map = Mapsui.Map;

    internal class ScaleWidget : IWidget {
        public bool Enabled { get; set; } = true;
        public Color Color { get; set; } = new Color(0, 0, 0, 255);
        public Color HaloColor { get; set; } = new Color(255, 255, 255, 255);
        public float StrokeWidth { get; set; } = 2f;
        public float StrokeWidthHalo { get; set; } = 4f;
        public Font Font { get; set; } = new() { FontFamily = "Arial", Size = 10 };
        /// <summary>
        /// The renderer computes the scale from this map; a null map makes CanTransform false, so
        /// nothing is drawn.
        /// </summary>
        private readonly Map _map;

        public ScaleWidget(Map map) {
            _map = map;
        }


        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public float MarginX { get; set; }
        public float MarginY { get; set; }
        public BoundingBox Envelope { get; set; }

        internal Map Map {
            get {
                return _map;
            }
        }

        public bool HandleWidgetTouched(INavigator navigator, Point position) => false;
        /// <summary>
        /// Returns true only when the map has a CRS and a transformation that reports support for
        /// projecting between that CRS and EPSG:4326; a null answer counts as false.
        /// </summary>
        public bool CanTransform() {
            if (_map?.CRS != null && _map.Transformation != null) {
                bool? tr = _map.Transformation.IsProjectionSupported(_map.CRS, "EPSG:4326");
                if (tr.HasValue && tr.Value == true) {
                    return true;
                }
            }
            return false;
        }
    }
}
