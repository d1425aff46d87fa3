/*
 * Describes and draws a pin marker: a teardrop outline filled with a gradient from white to
 * FillColor, stroked in BorderColor, with a solid circle in its head. CopyFrom, Equals,
 * GetHashCode and BuildSettingsString each extend the base version with CircleFillColor. Draw
 * reads every measurement for the current Size from MarkerMetrics and MarkerGeometry. A static
 * table built once holds one anchor point per marker size.
 */
using System;
using System.Drawing.Drawing2D;
using System.Text;
using Graphics = System.Drawing.Graphics;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using SolidBrush = System.Drawing.SolidBrush;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Pins
{
    /// <summary>
    /// Sizes map marker displays settings class for the Pin1.
    /// </summary>
    public class Pin1DisplaySettings : PinDisplaySettings
    {
        /// <summary>
        /// One anchor point per EMarkerSize, indexed by the enum's integer value.
        /// </summary>
        private static readonly Point[] _pinPointers;

        static Pin1DisplaySettings()
        {
            Array values = Enum.GetValues(typeof(EMarkerSize));
            // The array length is the number of enum members and each entry is stored at
            // (int)value, so the enum values must run from 0 to n-1 with no gaps, or the
            // assignment throws.
            _pinPointers = new Point[values.Length];

            foreach (EMarkerSize value in values)
            {
                // Both coordinates are half of MarkerMetrics.GetRadius, truncated to int: a radius
                // of 21 gives 10.5 and the point (10, 10).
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
        /// The get/set circle fill color.
        /// </summary>
        public Color CircleFillColor { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public Pin1DisplaySettings()
            : base(KeyPrefix, Color.Purple)
        {
            // Default circle colour, which CopyFrom replaces when copying from another
            // Pin1DisplaySettings.
            CircleFillColor = Color.LightGray;
        }

        /// <summary>
        /// The copy from.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        public override void CopyFrom(object obj)
        {
            Pin1DisplaySettings pin = obj as Pin1DisplaySettings;
            // Any object that is not a Pin1DisplaySettings leaves this object unchanged, including
            // its base properties.
            if (pin == null)
                return;

            base.CopyFrom(obj);
            CircleFillColor = pin.CircleFillColor;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public override bool Equals(object obj)
        {
            Pin1DisplaySettings pin = obj as Pin1DisplaySettings;
            if (pin == null)
                return false;

            // Equality needs a Pin1DisplaySettings, equal base settings and an equal circle
            // colour.
            if (!base.Equals(obj))
                return false;

            return CircleFillColor.Equals(pin.CircleFillColor);
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR combines the base hash with the circle colour's hash, covering the same extra
            // field that Equals compares.
            return base.GetHashCode() ^ CircleFillColor.GetHashCode();
        }

        /// <summary>
        /// The display hash code.
        /// </summary>
        /// <returns>
        /// The System.String.
        /// </returns>
        internal override string BuildSettingsString()
        {
            StringBuilder hashCode = new StringBuilder();
            hashCode.Append(base.BuildSettingsString());
            // Appending the circle colour means that changing it alone yields a different settings
            // string.
            hashCode.Append(CircleFillColor.ToHtmlHex());

            return hashCode.ToString();
        }

        /// <summary>
        /// The generate image.
        /// </summary>
        /// <param name="g">
        /// The g.
        /// </param>
        internal override void Draw(Graphics g)
        {
            // Width and height come from MarkerMetrics, and circle radius and border width come
            // from MarkerGeometry, all for the current Size.
            double width = MarkerMetrics.GetRadius(Size);
            double height = MarkerMetrics.GetOffset(Size);
            double circleRadius = MarkerGeometry.GetRadius(Size);
            double borderWidth = MarkerGeometry.GetBorderWidth(Size);
            // sides is the side of the arc's bounding square. For width 20 and border width 2 it
            // is 16, placed at (1, 1), so the arc centre is (9, 9), which equals width / 2 -
            // borderWidth / 2.
            double sides = width - borderWidth * 2;
            double borderTopM;
            double borderLeftM;
            // The two SineCosine calls turn ResourceTable values into horizontal and vertical
            // offsets with radius sides / 2. The path lines add these offsets to the arc centre.
            TempImageCache.SineCosine(ResourceTable.GetDouble(13), sides / 2, out borderLeftM, out borderTopM);
            double borderTopL;
            double borderLeftL;
            TempImageCache.SineCosine(ResourceTable.GetDouble(14), sides / 2, out borderLeftL, out borderTopL);
            double borderLeftR = width / 2.0d - borderWidth / 2.0d;
            // The tip sits at the arc centre's x, one and a half border widths above height: with
            // height 30 and border width 2 it is at y = 27.
            double borderBottomR = height - borderWidth - borderWidth / 2.0d;
            using (GraphicsPath gp = new GraphicsPath())
            {
                // draw main background fill color
                gp.AddLine(
                    (float)borderLeftR,
                    (float)borderBottomR,
                    (float)(width / 2.0d - borderWidth / 2.0d + borderLeftM),
                    (float)(width / 2.0d - borderWidth / 2.0d + borderTopM));
                // AddArc takes start and sweep angles in degrees, here read from ResourceTable, on
                // the square of side sides.
                gp.AddArc(
                    (float)(borderWidth / 2.0d),
                    (float)(borderWidth / 2.0d),
                    (float)sides,
                    (float)sides,
                    ResourceTable.GetFloat(1),
                    ResourceTable.GetFloat(2));
                // This line returns to the tip, so the path forms one closed outline for the
                // gradient brush.
                gp.AddLine(
                    (float)(width / 2.0d - borderWidth / 2.0d + borderLeftL),
                    (float)(width / 2.0d - borderWidth / 2.0d + borderTopL),
                    (float)borderLeftR,
                    (float)borderBottomR);
                // The gradient runs from white at the brush's centre point to FillColor at the
                // path edge.
                using (PathGradientBrush pgb = new PathGradientBrush(gp))
                {
                    pgb.CenterColor = Color.ConvertToDrawingColor(Color.White);
                    pgb.SurroundColors = new System.Drawing.Color[] { Color.ConvertToDrawingColor(FillColor) };
                    g.FillPath(pgb, gp);
                }

                // draw main background border color
                using (Pen pen = new Pen(Color.ConvertToDrawingColor(BorderColor), (float)(borderWidth)))
                {
                    // The border is drawn after the fill so it lies on top. The pen straddles the
                    // path, with half of borderWidth on each side.
                    g.DrawPath(pen, gp);
                }
            }

            // the middle circle
            using (SolidBrush middleColor = new SolidBrush(Color.ConvertToDrawingColor(CircleFillColor)))
            {
                // The bounding box is centred on the arc centre with a diameter of 2 ×
                // circleRadius. It is drawn last, so it covers the gradient.
                g.FillEllipse(middleColor,
                    (float)(width / 2.0d - borderWidth / 2.0d - circleRadius),
                    (float)(width / 2.0d - borderWidth / 2.0d - circleRadius),
                    (float)(circleRadius * 2.0d), (float)(circleRadius * 2.0d));
            }
        }
    }
}
