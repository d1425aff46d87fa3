/*
 * Holds drawing settings for tree markers: separate broadleaf and conifer icon paths, colours for
 * the normal, group, selected and filtered states, a scaling flag, and label settings like those
 * of tag markers. Group settings (opacity, colour, corner count and the label-on-area flag) sit
 * beside the per-tree ones. This type only stores the values and never checks or uses them.
 */
using Mapsui.Styles;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Styles {
    internal class TreeMarkerStyle : IStyle {
        public bool Enabled { get; set; } = true;
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public float Opacity { get; set; }

        public float GroupOpacity { get; set; }
        public SKPath BroadleafPath { get; set; }
        public SKPath ConiferPath { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
        public Color GroupColor { get; set; }
        public Color SelectedColor { get; set; }
        public Color FilteredColor { get; set; }
        public bool ScalingEnabled { get; set; }

        public int LabelVisibility { get; set; }
        public float LabelOpacity { get; set; }
        public bool PointToCenter { get; set; }
        public Color LabelColor { get; set; }
        public Color LabelBorderColor { get; set; }
        public int LabelFontSize { get; set; }
        public int LabelRotation { get; set; }
        /// <summary>
        /// Position, distance and rotation are plain integers with no range enforced here.
        /// </summary>
        public int LabelPosition { get; set; }
        public int LabelDistance { get; set; }
        public bool LabelDistanceEdge { get; set; }

        public bool LabelGroupArea { get; set; }
        public int GroupCorners { get; set; }
    } // TreeMarkerStyle
}
