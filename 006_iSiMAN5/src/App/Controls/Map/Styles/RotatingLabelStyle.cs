/*
 * Declares a label style that adds nothing to Mapsui's LabelStyle except a parameterless
 * constructor.
 */
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Utilities;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Styles {
    internal class RotatingLabelStyle : LabelStyle {
        public RotatingLabelStyle() { }
    } // RotatingLabelStyle
}
