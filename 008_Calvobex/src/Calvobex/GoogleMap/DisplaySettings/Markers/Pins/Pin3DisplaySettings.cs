/*
 * Settings and drawing for a pin whose outline is a closed path of two straight edges joined by a
 * half-circle arc, filled yellow by default. A static table, computed once for each EMarkerSize,
 * gives the anchor point. Draw reads sizes from MarkerMetrics and PinSizeTable to trace the
 * outline, fills it with a white-centred gradient and strokes it in the border colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml.Serialization;

using Calvobex.GoogleMap.Features.Markers;
using System.Drawing.Drawing2D;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Pins
{
    public class Pin3DisplaySettings : PinDisplaySettings
    {
        #region private fields

        private static readonly Point[] _dotCenter;

        /// <summary>
        /// Fills the anchor table by casting each enum value to int as an index, which requires
        /// EMarkerSize values to run from zero without gaps. Each centre is half the radius on both
        /// axes, truncated: a radius of 25 gives the point (12, 12).
        /// </summary>
        static Pin3DisplaySettings() {
            Array t = Enum.GetValues(typeof(EMarkerSize));
            _dotCenter = new Point[t.Length];
            foreach (EMarkerSize value in t) {
                double termi = MarkerMetrics.GetRadius(value) / 2;
                _dotCenter[(int) value] = new Point((int) termi, (int) termi);
            }
        }

        internal static Point GetAnchorPoint(EMarkerSize size) {
            return Pin3DisplaySettings._dotCenter[(int) size];
        }

        #endregion

        [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        public Pin3DisplaySettings()
            : base("黃色倒半圓型", Color.Yellow) {
        }

        #region ICopyable members

        public override void CopyFrom(object obj) {
            if (!(obj is Pin3DisplaySettings)) {
                return;
            }

            base.CopyFrom(obj);
        }

        #endregion
        
        internal override void Draw(Graphics g) {
            // Width comes from the marker radius and Height from the marker offset. The pin-size
            // width is used below both as the border pen thickness and as the inset margin.
            double Width = MarkerMetrics.GetRadius(this.Size);
            double Height = MarkerMetrics.GetOffset(this.Size);
            double diameter = PinSizeTable.GetWidth(this.Size);

            // 外徑直徑
            double D = Width - diameter * 2;

            // The arc endpoints are taken at 30 and 15 degrees on a circle of radius D/2. For D =
            // 20 the first pair is about (8.66, 5) and the second about (9.66, 2.59).
            double semiCos60Diameter = D / 2 * System.Math.Cos(30 * System.Math.PI / 180);
            double semiSin60Diameter = D / 2 * System.Math.Sin(30 * System.Math.PI / 180);

            double semiCos30Diameter = D / 2 * System.Math.Cos(15 * System.Math.PI / 180);
            double semiSin30Diameter = D / 2 * System.Math.Sin(15 * System.Math.PI / 180);

            // The start and end point sits half the pin-size width left of the horizontal middle
            // and one and a half widths above the bottom of the marker height.
            double constCenterX = Width / 2 - diameter / 2;
            double constCenterY = Height - diameter - diameter / 2;

            using (var path = new GraphicsPath()) {
                path.AddLine(
                    (float) constCenterX,
                    (float) constCenterY,
                    (float) (Width / 2f - diameter / 2f + semiCos30Diameter),
                    (float) (Width / 2f - diameter / 2f + semiSin30Diameter));
                // The arc's bounding square starts half a border width in from the top-left and
                // has side D. The sweep runs 180 degrees from a start angle of 210 degrees.
                path.AddArc(
                    (float) (diameter / 2),
                    (float) (diameter / 2),
                    (float) D,
                    (float) D,
                    180f + 30f,
                    180f);

                // Closes the outline back at the starting point, so FillPath and DrawPath treat it
                // as one region.
                path.AddLine(
                    (float) (Width / 2f - diameter / 2f + semiCos60Diameter),
                    (float) (Width / 2f - diameter / 2f + semiSin60Diameter),
                    (float) (constCenterX),
                    (float) (constCenterY));

                // The gradient runs from white at the path centre out to the fill colour at its
                // boundary. The brush and the pen are each disposed when their block ends, and the
                // path when the outer block ends.
                using (var brush = new PathGradientBrush(path)) {
                    brush.CenterColor = Color.ConvertToDrawingColor(Color.White);
                    brush.SurroundColors = new[] {Color.ConvertToDrawingColor(this.FillColor)};
                    g.FillPath(brush, path);
                }

                using (var borderPen = new Pen(Color.ConvertToDrawingColor(this.BorderColor), (float) diameter)) {
                    g.DrawPath(borderPen, path);
                }
            }
        }

    }
}
