namespace Calvobex.GoogleMap.GeoData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a linear overlay path of connected points
    /// </summary>
    public class Path
    {
        private List<LatLng> _latLngs;
        /// <summary>
        /// Specifies a list of connected LatLng
        /// </summary>
        public List<LatLng> LatLngs { get { return _latLngs; } private set { _latLngs = value; } }

        /// <summary>
        /// Initializes path with a empty list
        /// </summary>
        public Path()
        {
            LatLngs = new List<LatLng>();
        }

        /// <summary>
        /// Initializes path with a specified list
        /// </summary>
        /// <param name="latLngs">A list of connected LatLng</param>
        public Path(List<LatLng> latLngs)
        {
            LatLngs = latLngs ?? new List<LatLng>();
        }

        /// <summary>
        /// Removes all items from Path
        /// </summary>
        public void Clear()
        {
            LatLngs.Clear();
        }

        /// <summary>
        /// Determines whether two specified object have the same list of LatLng
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>Returns true if the object have the same list of LatLng else returns false</returns>
        public override bool Equals(object obj)
        {
            Path path = obj as Path;
            if (path != null)
            {
                return LatLngs.SequenceEqual(path.LatLngs);
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this Path
        /// </summary>
        /// <returns>A 32-bit signed integer hash code</returns>
        public override int GetHashCode()
        {
            return LatLngs.ContentHashCode();
        }
    }
}
