/*
 * Holds the gradient colours, radius and opacity for a heatmap layer, with copying, value equality
 * and hashing. The radius setter runs on every path, including the constructor and CopyFrom, so
 * values below 1 never reach the field. CopyFrom and Equals only act when the argument is another
 * HeatmapDisplaySettings.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calvobex.GoogleMap.DisplaySettings
{
    public class HeatmapDisplaySettings : IDisplaySettings
	{
        public List<GoogleData.Rgba> Gradient { get; private set; }

        private double radius;
        public double Radius { 
            get
            {
                    return radius;
            }
            set
            {
                // Negative values will not work for the simple case
                // Values less than +1 are not allowed by google and throw a JavaScript error
                if (value < 1)
                {
                    this.radius = 10;
                }
                else
                {
                    this.radius = value;
                }
            }
        }
        private double opacity;
        public double Opacity { 
            get
            {
                return opacity;
            }
            set
            {
            }
        }

        public HeatmapDisplaySettings()
        {
            Gradient = new List<GoogleData.Rgba>();

            Opacity = 0.6;
            Radius = 10;
        }

		public void CopyFrom(object obj)
		{

            HeatmapDisplaySettings settings = obj as HeatmapDisplaySettings;
            if (settings == null) return;
            // Clearing first makes the call replace the gradient rather than append to it, and a
            // new Rgba is built from each source entry instead of adding the source's items.
            Gradient.Clear();

            foreach (GoogleData.Rgba g in settings.Gradient)
                Gradient.Add(new GoogleData.Rgba(g));

            this.Opacity = settings.Opacity;
            this.Radius = settings.Radius;
            
		}

        public override bool Equals(object obj)
        {

            HeatmapDisplaySettings poly = obj as HeatmapDisplaySettings;
            if (poly == null) return false;

            // The gradient comparison follows order and uses Rgba's own equality, so the same
            // colours in another order make the settings unequal.
            if (!this.Gradient.SequenceEqual(poly.Gradient)) return false;
            if (this.Radius != poly.Radius) return false;
            if (this.Opacity != poly.Opacity) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return Gradient.ContentHashCode() ^ Radius.GetHashCode() ^ Opacity.GetHashCode() ;
        }

    }
}
