/*
 * Holds stroke and fill colours, opacities and stroke weight for a polygon, with copying and value
 * equality. The two opacity setters silently drop values outside 0 to 1 and keep the previous
 * value, while colours and weight are stored as given. CopyFrom sends every value through the same
 * setters, and Equals compares all five properties exactly.
 */
using Newtonsoft.Json;

using System;

namespace Calvobex.GoogleMap.DisplaySettings
{
    public class PolygonDisplaySettings : IDisplaySettings
    {
        private Color strokeColor;
        public Color StrokeColor
        {
            get
            {
                return strokeColor;
            }
            set
            {
                strokeColor = value;
            }
        }

        private double strokeOpacity;
        public double StrokeOpacity
        {
            get
            {
                return strokeOpacity;
            }
            set
            {
                // For example, setting 1.5 after 0.8 leaves 0.8 in place, and NaN fails both
                // comparisons, so it is dropped too.
                if (value >= 0 && value <= 1)
                {
                    strokeOpacity = value;
                }
            }
        }


        private int strokeWeight;
        public int StrokeWeight
        {
            get
            {
                return strokeWeight;
            }
            set
            {
                // There is no range check here, so zero or negative weights are stored.
                strokeWeight = value;
            }
        }

        private Color fillColor;
        public Color FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
            }
        }


        private double fillOpacity;
        public double FillOpacity
        {
            get
            {
                return fillOpacity;
            }
            set
            {
                if (value >= 0 && value <= 1)
                {
                    fillOpacity = value;
                }
            }
        }



        public PolygonDisplaySettings()
        {
            StrokeColor = Color.Red;
            FillColor = Color.Red;

            // These defaults pass the 0 to 1 checks; a default outside that range would leave the
            // field at its initial 0.
            FillOpacity = 0.35;
            StrokeOpacity = 0.8;
            StrokeWeight = 2;
        }

        public void CopyFrom(object obj)
        {
            PolygonDisplaySettings settings = obj as PolygonDisplaySettings;
            if (settings == null)
                return;
            this.StrokeColor = settings.StrokeColor;
            // Source opacities already passed the same range check when they were set, so these
            // assignments always take effect.
            this.StrokeOpacity = settings.StrokeOpacity;
            this.StrokeWeight = settings.StrokeWeight;

            this.FillOpacity = settings.FillOpacity;
            this.FillColor = settings.FillColor;

        }

        public override bool Equals(object obj)
        {

            PolygonDisplaySettings polys = obj as PolygonDisplaySettings;
            if (polys == null) return false;

            if (!this.StrokeColor.Equals(polys.StrokeColor))
                return false;


            // Opacities are compared with exact equality, so 0.35 and a computed 0.3500000001
            // count as different.
            if (!(this.StrokeOpacity == polys.StrokeOpacity))
                return false;
            if (!(this.StrokeWeight == polys.StrokeWeight))
                return false;

            if (!(this.FillColor.Equals(polys.FillColor)))
                return false;

            if (!(this.FillOpacity == polys.FillOpacity))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return this.StrokeColor.GetHashCode() ^ this.StrokeOpacity.GetHashCode() ^ this.StrokeWeight.GetHashCode() ^ this.FillColor.GetHashCode() ^ this.FillOpacity.GetHashCode();
        }
    }


}
