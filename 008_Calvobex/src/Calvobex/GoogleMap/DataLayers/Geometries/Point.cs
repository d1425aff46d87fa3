namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    using System.Collections.Generic;

    /// <summary>
    /// Point makes it easy to create Google Maps API's Point objects and manipulate them
    /// 
    /// creates an object representation of the passed in point in the Google Maps API format
    /// 
    /// Description of JSON Data format you can find here https://developers.google.com/maps/documentation/utilities/reference#geojson
    /// Examples describing JSON Data format you can find here https://developers.google.com/maps/documentation/utilities/geojson-examples
    /// </summary>
    public class Point : Geometry
    {
        #region Props

        public double Lat { get; private set; }

        public double Lng { get; private set; }

        #endregion


        #region Constructor

        public Point(double lat, double lng)
            : base(EGeometryType.Point)
        {
            Lat = lat;
            Lng = lng;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clear Geometry
        /// </summary>
        public override void Clear()
        {
        }

        /// <summary>
        /// Copy Point
        /// </summary>
        /// <returns></returns>
        public Point CopyTo()
        {
            return new Point(Lat, Lng);
        }

        /// <inheritdoc />
        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        internal override object ToDictionary()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("type", this.Type.ToString());
            data.Add("coordinates", new double[] { this.Lng, this.Lat });
            return data;
        }

        /// <summary>
        ///  Equality test
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Point other = obj as Point;
            if (other == null)
                return false;

            if (!base.Equals(obj))
                return false;

            if (Lat != other.Lat)
                return false;

            return Lng == other.Lng;
        }

        /// <summary>
        /// Return hashcode of point
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Lat.GetHashCode() ^ Lng.GetHashCode();
        }

        #endregion
    }
}
