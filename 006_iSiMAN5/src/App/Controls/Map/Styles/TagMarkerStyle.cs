/*
 * Holds drawing settings for tag markers and their labels: icon path, size, normal and selected
 * colours, visibility and work-state codes, and label opacity, colours, font size, rotation,
 * position and distance. It holds values only; renderers read them.
 */
using Mapsui.Styles;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Styles {
    internal class TagMarkerStyle : IStyle {
        public bool Enabled { get; set; } = true;
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public float Opacity { get; set; }

        /// <summary>
        /// Visibility, WorkState and the label position codes are plain integers, and this type
        /// gives their values no meaning or range.
        /// </summary>
        public int Visibility { get; set; }
        public int WorkState { get; set; }
        public SKPath IconPath { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
        public Color SelectedColor { get; set; }

        public int LabelVisibility { get; set; }
        public float LabelOpacity { get; set; }
        public Color LabelColor { get; set; }
        public Color LabelBorderColor { get; set; }
        public int LabelFontSize { get; set; }
        public int LabelRotation { get; set; }
        public int LabelPosition { get; set; }
        public int LabelDistance { get; set; }
        public bool LabelDistanceEdge { get; set; }
    }
}
