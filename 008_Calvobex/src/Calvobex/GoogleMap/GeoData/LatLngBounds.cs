namespace Calvobex.GoogleMap.GeoData
{
    using System;
    using System.Linq;

    /// <summary>
    /// Represents a rectangular geographic area on a map
    /// </summary>
    public class LatLngBounds
    {
        private LatLng _swLatLng;
        /// <summary>
        /// Gets the south west coordinates of the LatLngBounds
        /// </summary>
        public LatLng SwLatLng { get { return _swLatLng; } private set { _swLatLng = value; } }

        private LatLng _neLatLng;
        /// <summary>
        /// Gets the north east coordinates of the LatLngBounds
        /// </summary>
        public LatLng NeLatLng { get { return _neLatLng; } private set { _neLatLng = value; } }

        /// <summary>
        /// Initializes a new instance of the LatLngBounds class with specifiec coordinates
        /// </summary>
        /// <param name="swLat">South west latitude</param>
        /// <param name="swLng">South west longitude</param>
        /// <param name="neLat">North east latitude</param>
        /// <param name="neLng">North east longitude</param>
        public LatLngBounds(double swLat, double swLng, double neLat, double neLng)
        {
            SwLatLng = new LatLng(swLat, swLng);
            NeLatLng = new LatLng(neLat, neLng);
        }

        /// <summary>
        /// Initializes a new instance of LatLngBounds class with coordinates from a different LatLngBounds
        /// </summary>
        /// <param name="latLngBounds">LatLngBounds</param>
        public LatLngBounds(LatLngBounds latLngBounds)
        {
            SwLatLng = new LatLng(latLngBounds.SwLatLng);
            NeLatLng = new LatLng(latLngBounds.NeLatLng);
        }

        /// <summary>
        /// Determines whether two specified object have the same south west and north east coordinates
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>Returns true if the object have the same south west and north east coordinates else returns false</returns>
        public override bool Equals(object obj)
        {
            LatLngBounds latLngBounds = obj as LatLngBounds;
            if (latLngBounds != null)
            {
                if (SwLatLng.Equals(latLngBounds.SwLatLng))
                {
                    return NeLatLng.Equals(latLngBounds.NeLatLng);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this LatLngBounds
        /// </summary>
        /// <returns>A 32-bit signed integer hash code</returns>
        public override int GetHashCode()
        {
            return SwLatLng.GetHashCode() ^ NeLatLng.GetHashCode();
        }
    }
}
