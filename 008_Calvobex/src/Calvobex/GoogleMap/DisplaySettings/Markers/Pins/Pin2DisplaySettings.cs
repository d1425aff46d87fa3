/*
 * Describes and draws a pin marker with no inner circle: a teardrop path filled with a gradient
 * from white to FillColor and stroked in BorderColor. Measurements for the current Size come from
 * MarkerMetrics and PinGeometry. A static table holds one anchor point per size. Equals,
 * GetHashCode and BuildSettingsString are not overridden here.
 */
using System;
using System.Drawing.Drawing2D;
using Graphics = System.Drawing.Graphics;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Pins
{
    /// <summary>
    /// Sizes map marker displays settings class for the Pin2.
    /// </summary>
    public class Pin2DisplaySettings : PinDisplaySettings
    {
        /// <summary>
        /// Anchor points per EMarkerSize, built once in the static constructor.
        /// </summary>
        private static readonly Point[] _pinPointers;

        static Pin2DisplaySettings()
        {
            Array values = Enum.GetValues(typeof(EMarkerSize));
            // The array is sized to the enum's member count and indexed by (int)value, so the enum
            // values must be contiguous from 0.
            _pinPointers = new Point[values.Length];

            foreach (EMarkerSize value in values)
            {
                // Half of MarkerMetrics.GetRadius, truncated to int: 15 gives 7.5 and the point
                // (7, 7).
                double pinBottomCenterUnscaled = MarkerMetrics.GetRadius(value) / 2.0d;
                _pinPointers[(int)value] =
                    new Point((int)pinBottomCenterUnscaled, (int)pinBottomCenterUnscaled);
            }
        }

        internal static Point GetAnchorPoint(EMarkerSize size)
        {
            // A size outside the table's range throws IndexOutOfRangeException.
            return _pinPointers[(int)size];
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        public Pin2DisplaySettings()
            : base(KeyPrefix, Color.Red)
        {
        }

        /// <summary>
        /// The copy from.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        public override void CopyFrom(object obj)
        {
            Pin2DisplaySettings pin = obj as Pin2DisplaySettings;
            // Only another Pin2DisplaySettings is copied. Any other object, including a
            // Pin1DisplaySettings, is ignored.
            if (pin == null)
                return;

            base.CopyFrom(obj);
        }

        /// <summary>
        /// The generate image.
        /// </summary>
        /// <param name="g">
        /// The g.
        /// </param>
        internal override void Draw(Graphics g)
        {
            double width = MarkerMetrics.GetRadius(Size);
            double height = MarkerMetrics.GetOffset(Size);
            // The border width comes from PinGeometry.GetRadius. Since sides = width - 2 ×
            // borderWidth, a larger value shrinks the head arc: width 20 and border 3 give 14.
            double borderWidth = PinGeometry.GetRadius(Size);
            double sides = width - borderWidth * 2;
            double borderTopM;
            double borderLeftM;
            // The two SineCosine calls give offsets with radius sides / 2 from the arc centre at
            // width / 2 - borderWidth / 2, where the straight edges meet the arc.
            TempImageCache.SineCosine(ResourceTable.GetDouble(13), sides / 2, out borderLeftM, out borderTopM);
            double borderTopL;
            double borderLeftL;
            TempImageCache.SineCosine(ResourceTable.GetDouble(14), sides / 2, out borderLeftL, out borderTopL);
            double borderLeftR = width / 2.0d - borderWidth / 2.0d;
            // The tip sits one and a half border widths above height, horizontally at the arc
            // centre.
            double borderBottomR = height - borderWidth - borderWidth / 2.0d;
            using (GraphicsPath gp = new GraphicsPath())
            {
                // draw main background fill color
                gp.AddLine(
                    (float)borderLeftR,
                    (float)borderBottomR,
                    (float)(width / 2.0d - borderWidth / 2.0d + borderLeftM),
                    (float)(width / 2.0d - borderWidth / 2.0d + borderTopM));
                gp.AddArc(
                    (float)(borderWidth / 2.0d),
                    (float)(borderWidth / 2.0d),
                    (float)sides,
                    (float)sides,
                    ResourceTable.GetFloat(1),
                    ResourceTable.GetFloat(2));
                // This line returns to the tip, closing the outline that the gradient brush fills.
                gp.AddLine(
                    (float)(width / 2.0d - borderWidth / 2.0d + borderLeftL),
                    (float)(width / 2.0d - borderWidth / 2.0d + borderTopL),
                    (float)borderLeftR,
                    (float)borderBottomR);
                // The gradient runs from white at the centre point to FillColor at the edge.
                using (PathGradientBrush pgb = new PathGradientBrush(gp))
                {
                    pgb.CenterColor = Color.ConvertToDrawingColor(Color.White);
                    pgb.SurroundColors = new System.Drawing.Color[] { Color.ConvertToDrawingColor(FillColor) };
                    g.FillPath(pgb, gp);
                }

                // draw main background border color
                using (Pen pen = new Pen(Color.ConvertToDrawingColor(BorderColor), (float)borderWidth))
                {
                    // The stroke follows the fill so the border stays visible, with half the pen
                    // width on each side of the path.
                    g.DrawPath(pen, gp);
                }
            }
        }
    }
}
