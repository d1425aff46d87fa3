/*
 * Holds the colours, opacities and stroke weight used to draw a circle, keeping stroke weight and
 * fill opacity within bounds read from ResourceTable. Every write, including those from the
 * constructor and CopyFrom, goes through the property setters, so the bounds checks apply in all
 * cases. Equals compares all five properties. GetHashCode combines the same five properties, so
 * settings that Equals reports as equal always share a hash code.
 */
using Calvobex.GoogleMap;
using System.Drawing;

namespace Calvobex.GoogleMap.DisplaySettings
{
    /// <summary>
    /// Defines the display settings used to render a circle on the map.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="FillColor"/> defines the color to be used to fill in the circle,
    /// and <see cref="StrokeColor"/> defines the color of the circle's stroke.
    /// </para>
    /// <para>
    /// <see cref="StrokeOpacity"/> defines the opacity of <see cref="StrokeColor"/>,
    /// <see cref="StrokeWeight"/> defines the weight of the circle's stroke, and
    /// <see cref="FillOpacity"/> defines the opacity of <see cref="FillColor"/>.
    /// </para>
    /// </remarks>
    /// <example>
    /// <code language="cs" title="Draw a circle with FillColor=Blue, StrokeColor = Red"
    /// outputLanguage="vb,cs,wpf">
    /// circle.DisplaySettings.StrokeColor = 
    ///    Color.FromArgb( 128, 255, 0, 0 );
    /// circle.DisplaySettings.StrokeOpacity = 0.2;
    /// circle.DisplaySettings.StrokeWeight = 10;
    /// circle.DisplaySettings.FillColor = 
    ///    Color.FromArgb( 128, 0, 0, 255 );
    /// circle.DisplaySettings.FillOpacity = 0.6;
    /// </code>
    /// </example>
    public class CircleDisplaySettings : IDisplaySettings
    {
        private double strokeOpacity;
        /// <summary>
        /// Written only by the StrokeWeight setter, so it holds either an accepted value or the
        /// fallback default.
        /// </summary>
        private int strokeWeight;
        /// <summary>
        /// Written only by the FillOpacity setter, so it holds either an accepted value or the
        /// fallback default.
        /// </summary>
        private double fillOpacity;
        private Color strokeColor;
        private Color fillColor;
        /// <summary>
        /// Defines the color of the Circle's stroke
        /// </summary>
        /// <remarks>
        /// <para>Change this value to change the color of the circle's stroke.</para>
        /// </remarks>
        public Color StrokeColor
        {
            get { return strokeColor; }
            set { strokeColor = value; }
        }
        /// <summary>
        /// Defines the opacity of the Circle's stroke
        /// </summary>
        public double StrokeOpacity
        {
            get { return strokeOpacity; }
            // Unlike StrokeWeight and FillOpacity, this setter stores any value with no range
            // check.
            set { strokeOpacity = value; }
        }
        /// <summary>
        /// Defines the weight, in pixels, used to draw the 
        /// circle's stroke.
        /// </summary>
        public int StrokeWeight
        {
            get { return strokeWeight; }
            set
            {
                // A value below the lower bound is replaced by the default entry rather than
                // clamped to the bound.
                if (value < ResourceTable.GetInt(1))
                {
                    strokeWeight = ResourceTable.GetInt(6);
                }
                else if (value > ResourceTable.GetInt(25))
                {
                    // A value above the upper bound is ignored and the previous weight is kept.
                    // For example, setting 5 and then a value above the bound leaves 5.
                    return;
                }
                else
                {
                    strokeWeight = value;
                }
            }
        }
        /// <summary>
        /// Defines the color used to fill the circle
        /// </summary>
        /// <remarks>
        /// <para>
        /// Defines the color used to fill the circle.
        /// </para>
        /// </remarks>
        public Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }
        /// <summary>
        /// Defines the opacity used to fill the circle
        /// </summary>
        public double FillOpacity
        {
            get { return fillOpacity; }
            set
            {
                // Same pattern as StrokeWeight: values too low fall back to the default, and
                // values too high are dropped.
                if (value < ResourceTable.GetDouble(1))
                {
                    // This is the same entry the constructor uses, so a too-low value restores the
                    // initial fill opacity.
                    fillOpacity = ResourceTable.GetDouble(9);
                }
                else if (value > ResourceTable.GetDouble(6))
                {
                    // Returns without writing, so the earlier fill opacity stays in effect.
                    return;
                }
                else
                {
                    fillOpacity = value;
                }
            }
        }
        /// <summary>
        /// Default constructor, initializes the settings with
        /// standard defaults.
        /// </summary>
        public CircleDisplaySettings()
        {
            StrokeColor = Color.Orange;
            // Goes through the setter, so the default also passes the range check. It is the same
            // entry the setter uses as its low fallback.
            StrokeWeight = ResourceTable.GetInt(6);
            StrokeOpacity = ResourceTable.GetDouble(6);
            FillColor = Color.Orange;
            FillOpacity = ResourceTable.GetDouble(9);
        }
        /// <summary>
        /// Copies all the DisplaySettings properties from 
        /// the incoming settings to 'this'
        /// </summary>
        /// <param name="obj">The settings from which to copy</param>
        public void CopyFrom(object obj)
        {
            // A null argument, or one of another type, leaves this instance unchanged.
            CircleDisplaySettings settings = obj as CircleDisplaySettings;
            if (settings != null)
            {
                StrokeColor = settings.StrokeColor;
                FillColor = settings.FillColor;
                // Copying through the setters applies the bounds checks again. A value the source
                // already accepted under the same bounds passes unchanged.
                StrokeWeight = settings.StrokeWeight;
                StrokeOpacity = settings.StrokeOpacity;
                FillOpacity = settings.FillOpacity;
            }
        }
        /// <summary>
        /// Compares two CircleDisplaySettings objects and
        /// tells you whether they're the same
        /// </summary>
        /// <param name="obj">The CircleDisplaySettings to compare to this one</param>
        /// <returns>True if all the settings are the same; otherwise false</returns>
        /// <example>
        /// This sample shows how to use Equals
        /// <code language="cs" title="Usage Sample" outputLanguage="vb,cs,wpf">
        /// if (settings1.Equals(settings2))
        /// {
        ///    Console.WriteLine("Settings 1 are the same as Settings 2!");
        /// }
        /// else
        /// {
        ///    Console.WriteLine("Settings 1 are not the same as Settings 2!");
        /// }
        /// </code>
        /// </example>
        public override bool Equals(object obj)
        {
            CircleDisplaySettings settings = obj as CircleDisplaySettings;
            if (settings != null)
            {
                // The opacities are compared with exact double equality, so 0.1 + 0.2 and 0.3
                // count as different.
                if (StrokeColor.Equals(settings.StrokeColor) && (StrokeOpacity == settings.StrokeOpacity) &&
                    FillColor.Equals(settings.FillColor) && (StrokeWeight == settings.StrokeWeight))
                {
                    // The four earlier properties match, so the fifth one alone decides the
                    // result.
                    return FillOpacity == settings.FillOpacity;
                }
            }
            // Reached when obj is null, of another type, or differs in a property. The result is
            // then the ResourceTable entry compared with zero.
            return ResourceTable.GetInt(0) != 0;
        }
        /// <summary>
        /// Generates a hash code for this Circle, based upon
        /// all the properties.  Useful for quick comparison
        /// of Circles.
        /// </summary>
        /// <returns>The HashCode for this Circle</returns>
        /// <example>
        /// This sample shows how to use <see cref="GetHashCode"/>
        /// to compare two Circles for
        /// equality easily.
        /// <code language="cs" title="Usage Sample" outputLanguage="vb,cs,wpf">
        /// if (Circle1.GetHashCode() == Circle2.GetHashCode())
        /// {
        ///    Console.WriteLine("Circle 1 is the same as Circle 2!");
        /// }
        /// else
        /// {
        ///    Console.WriteLine("Circles 1 is not the same as Circle 2!");
        /// }
        /// </code>
        /// </example>
        public override int GetHashCode()
        {
            // Combines the five property hashes with XOR. Because Equals requires all five to
            // match, equal settings always produce the same value.
            return StrokeColor.GetHashCode() ^ StrokeOpacity.GetHashCode() ^
                StrokeWeight.GetHashCode() ^ FillColor.GetHashCode() ^
                FillOpacity.GetHashCode();
        }
    }
}
