namespace Calvobex.GoogleMap.GeoData
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Represents a point on the map
    /// </summary>
    public class LatLng
    {
        private double _lat;
        /// <summary>
        /// Specifies the Latitude portion of the coordinates
        /// </summary>
        public double Lat { get { return _lat; } set { _lat = value; } }

        private double _lng;
        /// <summary>
        /// Specifies the Longitude portion of the coordinates
        /// </summary>
        public double Lng { get { return _lng; } set { _lng = value; } }

        /// <summary>
        /// Initializes a LatLng class with default coordinates
        /// </summary>
        public LatLng()
        {
            Lat = 1;
            Lng = 1;
        }

        /// <summary>
        /// Initializes a new instance of LatLng class with specifed latitude and longitude
        /// </summary>
        /// <param name="lat">Latitude</param>
        /// <param name="lng">Longitude</param>
        public LatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        /// <summary>
        /// Initializes a new instance of LatLng class with coordinates from a different LatLng
        /// </summary>
        /// <param name="latLng">A latitude/longitude</param>
        public LatLng(LatLng latLng)
        {
            Lat = latLng.Lat;
            Lng = latLng.Lng;
        }

        /// <summary>
        /// Determines whether two specified object have the same latitude and longitude
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>Returns true if the object have the same coordinates else returns false</returns>
        public override bool Equals(object obj)
        {
            LatLng latLng = obj as LatLng;
            if (latLng != null)
            {
                if (Lat.Equals(latLng.Lat))
                {
                    return Lng.Equals(latLng.Lng);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this LatLng
        /// </summary>
        /// <returns>A 32-bit signed integer hash code</returns>
        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ Lng.GetHashCode();
        }

        /// <summary>
        /// Overrides the ToString method
        /// </summary>
        /// <returns>The LatLng in string format Lat, Lng</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            stringBuilder.Append("\"Lat\":");
            stringBuilder.Append(Lat);
            stringBuilder.Append(",");
            stringBuilder.Append("\"Lng\":");
            stringBuilder.Append(Lng);
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }
    }
}
