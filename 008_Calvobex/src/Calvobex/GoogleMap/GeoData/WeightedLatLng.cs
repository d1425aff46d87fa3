namespace Calvobex.GoogleMap.GeoData
{
    using System;
    using System.Linq;

    /// <summary>
    /// WeightedLatLng is same as LatLng but have a Weight field
    /// </summary>
    public class WeightedLatLng : LatLng
    {
        private double _weight;
        /// <summary>
        /// Specifies the weight of a LatLng
        /// </summary>
        public double Weight { get { return _weight; } set { _weight = value; } }

        /// <summary>
        /// Initializes a new instance of LatLng class with specifed latitude, longitude and weight
        /// </summary>
        /// <param name="lat">Latitude</param>
        /// <param name="lng">Longitude</param>
        /// <param name="weight">Weight</param>
        public WeightedLatLng(double lat, double lng, double weight) : base(lat, lng)
        {
            Weight = weight;
        }

        /// <summary>
        /// Initializes a new instance of WeightedLatLng class with coordinates and weight from a different WeightedLatLng
        /// </summary>
        /// <param name="weightedLatLng">A latitude/longitude/weight</param>
        public WeightedLatLng(WeightedLatLng weightedLatLng) : base(weightedLatLng)
        {
            Weight = weightedLatLng.Weight;
        }

        /// <summary>
        /// Determines whether two specified object have the same latitude, longitude and weight
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>Returns true if the object have the same latitude, longitude and weight else returns false</returns>
        public override bool Equals(object obj)
        {
            WeightedLatLng weightedLatLng = obj as WeightedLatLng;
            if (weightedLatLng != null)
            {
                if (base.Equals(weightedLatLng))
                {
                    return Weight == weightedLatLng.Weight;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this WeightedLatLng
        /// </summary>
        /// <returns>A 32-bit signed integer hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Weight.GetHashCode();
        }
    }
}
