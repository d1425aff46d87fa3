using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Features;

namespace Calvobex.GoogleMap.Geometry
{
    /// <summary>
    /// Provides geometry calculations for locations, paths and shapes on the map.
    /// </summary>
    public class GeometryService
    {
        private readonly DynamicGeometry geometry;

        internal GeometryService(DynamicGeometry provider)
        {
            this.geometry = provider;
        }

        ///
        /// <summary>
        /// Returns the area as a number in square meters, of the polygon formed by the path, as specified by the given path.
        /// </summary>
        /// <param name="path">The path for which the area is being computed. This can be null.</param>
        /// <returns>The area, in meters or null if the method cannot be executed.</returns>
        ///
        public double? ComputeArea(Path path)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.GetPathArea(path);
        }

        ///
        /// <summary>
        /// Returns the distance, in meters, between the specified locations.
        /// </summary>
        /// <param name="from">The location from which to do the computation. This can be null.</param>
        /// <param name="to">The location to which to compute the distance or null.</param>
        /// <returns>The distance, in meters or null if the method cannot be executed.</returns>
        ///
        public double? ComputeDistanceBetween(LatLng from, LatLng to)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.GetDistance(from, to);
        }

        ///
        /// <summary>
        /// Returns the heading from one LatLng to a LatLng on a compass, in degrees,
        ///  clockwise from north. This value may be null.
        /// </summary>
        /// <param name="from">The location from which to do the computation. This can be null.</param>
        /// <param name="to">The location to which to compute the distance or null.</param>
        /// <returns>The heading, in degrees, or null if the method cannot be executed.</returns>
        ///
        public double? ComputeHeading(LatLng from, LatLng to)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.GetBearing(from, to);
        }

        ///
        /// <summary>
        /// Returns the length of the given path. This value may be null.
        /// </summary>
        /// <param name="path">The path for the length computation. This can be null.</param>
        /// <returns>The length, in meters, or null if the method cannot be executed.</returns>
        ///
        public double? ComputeLength(Path path)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.GetPathLength(path);
        }

        ///
        /// <summary>
        /// Returns the LatLng resulting from moving a distance from an origin in the specified heading (expressed in meters and degrees clockwise from north). This value may be null.
        /// </summary>
        /// <param name="from">The location from which to do the computation. This can be null.</param>
        /// <param name="distance">The distance, in meters.</param>
        /// <param name="heading">The heading, in degrees.</param>
        /// <returns>The resulting location or null.</returns>
        ///
        public LatLng ComputeOffset(LatLng from, double distance, double heading)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.Translate(from, distance, heading);
        }

        ///
        /// <summary>
        /// Returns the location of origin when provided with a <see cref="LatLng"/> destination, meters travelled and original heading.
        /// Headings are expressed in degrees clockwise from North.
        /// </summary>
        /// <param name="to">The destination location.</param>
        /// <param name="distance">The distance, in meters.</param>
        /// <param name="heading">The heading, in degrees.</param>
        /// <returns>The resulting location or null.</returns>
        ///
        public LatLng ComputeOffsetOrigin(LatLng to, double distance, double heading)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.TranslateRelative(to, distance, heading);
        }

        ///
        /// <summary>
        /// Returns the area of the polygon, in square meters or null when the method cannot be executed.
        /// </summary>
        /// <param name="path">The path for which the area is being computed. This can be null.</param>
        /// <returns>The area of the polygon, in square meters or null.</returns>
        /// <remarks>Whereas the <see cref="ComputeArea"/> method returns only the positive magnitude of the polygon area,
        /// this method returns the signed (positive or negative) area based on the direction of the path node
        /// positioning.</remarks>
        ///
        public double? ComputeSignedArea(Path path)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.GetSignedPathArea(path);
        }

        ///
        /// <summary>
        /// Returns the LatLng which lies the given fraction of the way between the
        /// origin LatLng and the destination LatLng. This value may be null.
        /// </summary>
        /// <param name="from">The origin location.</param>
        /// <param name="to">The destination location.</param>
        /// <param name="fraction">The fraction between two LatLng values.</param>
        /// <returns>The interpolated LatLng value.</returns>
        ///
        public LatLng Interpolate(LatLng from, LatLng to, double fraction)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.Interpolate(from, to, fraction);
        }

        ///
        /// <summary>
        /// Checks if the give LatLng resides within a polygon.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="polygon">The polygon.</param>
        /// <returns><c>true</c> if the point is in a polygon, <c>false</c> otherwise.</returns>
        /// <remarks>see it <see href="https://developers.google.com/maps/documentation/javascript/reference#poly-utils">here</see>.</remarks>
        /// <seealso cref="GeoData.LatLng"/>
        ///
        public bool? ContainsLocation(LatLng point, Polygon polygon)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.IsPointInPolygon(point, polygon);
        }

        ///
        /// <summary>
        /// Checks if the given point lies on, or near the edge of the polyline. The
        /// point is close to the polyline if it's less than tolerance meters away from
        /// the polyline.
        /// </summary>
        /// <param name="point">The given point.</param>
        /// <param name="polyline">The polyline object.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns><c>true</c> if the given point is on, or near the edge of the polyline, <c>false</c> otherwise.</returns>
        /// <remarks>see it <see href="https://developers.google.com/maps/documentation/javascript/reference#poly-utils">here</see>.</remarks>
        /// <seealso cref="GeoData.LatLng"/>
        ///
        public bool? IsLocationOnEdge(LatLng point, Polyline polyline, double tolerance = 1e-9)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.IsNearPolyline(point, polyline, tolerance);
        }

        ///
        /// <summary>
        /// Checks if the given point lies on, or near the edge of the polygon. The
        /// location is close to the edge if it's less than tolerance meters away from the
        /// edge.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="polygon">The polygon.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns><c>true</c> if the given point is on, or near the edge of the polygon, <c>false</c> otherwise.</returns>
        /// <remarks>see it <see href="https://developers.google.com/maps/documentation/javascript/reference#poly-utils">here</see>.</remarks>
        /// <seealso cref="GeoData.LatLng"/>
        ///
        public bool? IsLocationOnEdge(LatLng point, Polygon polygon, double tolerance = 1e-9)
        {
            this.geometry.Host.EnsureInitialized();
            return this.geometry.IsNearPolygon(point, polygon, tolerance);
        }
    }
}
