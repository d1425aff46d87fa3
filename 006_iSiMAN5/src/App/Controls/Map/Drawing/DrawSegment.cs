/*
 * Holds one numbered segment of a drawn shape with its two end points and its formatted
 * measurements.
 */
using Mapsui.Geometries;


namespace iSiMAN5.App.Controls.Map.Drawing
{
    internal class DrawSegment
    {
        public int Index { get; set; }

        public Mapsui.Geometries.Point Start { get; set; }

        public Mapsui.Geometries.Point End { get; set; }

        public string Dimensions { get; internal set; }
    }
}
