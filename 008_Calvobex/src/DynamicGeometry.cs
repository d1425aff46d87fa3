using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.GeoData.Extensions;
using Calvobex.GoogleMap.GeoData;

internal class DynamicGeometry
{
    BridgeBase host;

    /// <summary>
    /// The bridge that this geometry is linked to.
    /// </summary>
    internal BridgeBase Host
    {
        get { return host; }
        private set { host = value; }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="host">BridgeBase</param>
    internal DynamicGeometry(BridgeBase host)
    {
        this.Host = host;
    }

    /// <summary>
    /// Returns the length of a path on Earth.
    /// </summary>
    /// <param name="path">A path.</param>
    /// <returns>The length of the path in meters.</returns>
    public double? GetPathLength(Path path)
    {
        string pathJson = path.ToJson();
        double? len = (double)Host.InvokeMember("google.maps.geometry.spherical.computeLength", new object[] { pathJson });
        return len;
    }

    /// <summary>
    /// Returns the distance, in meters, between two LatLngs.
    /// </summary>
    /// <param name="from">The LatLng of the first location.</param>
    /// <param name="to">The LatLng of the second location.</param>
    /// <returns>The distance, in meters.</returns>
    public double? GetDistance(LatLng from, LatLng to)
    {
        double? dist = (double)Host.InvokeMember("google.maps.geometry.spherical.computeDistanceBetween", new object[] {
            from.Lat, from.Lng, to.Lat, to.Lng
        });
        return dist;
    }

    /// <summary>
    /// Returns the bearing from one LatLng to another.
    /// </summary>
    /// <param name="from">The LatLng of the first location.</param>
    /// <param name="to">The LatLng of the second location.</param>
    public double? GetBearing(LatLng from, LatLng to)
    {
        double? heading = (double)Host.InvokeMember("google.maps.geometry.spherical.computeHeading", new object[] {
            from.Lat, from.Lng, to.Lat, to.Lng
        });
        return heading;
    }

    /// <summary>
    /// Returns the area of a closed path on Earth.
    /// </summary>
    /// <param name="path">A closed path.</param>
    /// <returns>The area of the path in square meters.</returns>
    public double? GetPathArea(Path path)
    {
        string pathJson = path.ToJson();
        double? area = (double)Host.InvokeMember("google.maps.geometry.spherical.computeArea", new object[] { pathJson });
        return area;
    }

    /// <summary>
    /// Returns the LatLng resulting from moving a distance from an origin in the specified heading (expressed in degrees clockwise from north).
    /// </summary>
    /// <param name="from">The LatLng of the origin of the computation.</param>
    /// <param name="distance">The distance travelled, in meters.</param>
    /// <param name="heading">The heading in degrees clockwise from north.</param>
    /// <returns>The LatLng of the destination.</returns>
    public LatLng Translate(LatLng from, double distance, double heading)
    {
        dynamic latLng = Host.InvokeMember("google.maps.geometry.spherical.computeOffset", new object[] {
            from.Lat, from.Lng, distance, heading
        });

        if (latLng == null)
            return null;

        return new LatLng((double)latLng.lat, (double)latLng.lng);
    }

    /// <summary>
    /// Returns the origin LatLng from which moving a distance in the specified heading ends at the given LatLng.
    /// </summary>
    /// <param name="from">The LatLng of the destination of the movement.</param>
    /// <param name="distance">The distance travelled.</param>
    /// <param name="heading">The heading.</param>
    /// <returns>The LatLng of the origin.</returns>
    public LatLng TranslateRelative(LatLng from, double distance, double heading)
    {
        dynamic latLng = Host.InvokeMember("google.maps.geometry.spherical.computeOffsetOrigin", new object[] {
            from.Lat, from.Lng, distance, heading
        });

        if (latLng == null)
            return null;

        return new LatLng((double)latLng.lat, (double)latLng.lng);
    }

    /// <summary>
    /// Returns the signed area of a closed path on Earth; its sign follows the direction of the path.
    /// </summary>
    /// <param name="path">A closed path.</param>
    public double? GetSignedPathArea(Path path)
    {
        string pathJson = path.ToJson();
        double? area = (double)Host.InvokeMember("google.maps.geometry.spherical.computeSignedArea", new object[] { pathJson });
        return area;
    }

    /// <summary>
    /// Returns the LatLng which lies the given fraction of the way between the origin LatLng and the destination LatLng.
    /// </summary>
    /// <param name="from">The LatLng from which to start.</param>
    /// <param name="to">The LatLng toward which to travel.</param>
    /// <param name="fraction">A number between 0 and 1.</param>
    public LatLng Interpolate(LatLng from, LatLng to, double fraction)
    {
        dynamic latLng = Host.InvokeMember("google.maps.geometry.spherical.interpolate", new object[] {
            from.Lat, from.Lng, to.Lat, to.Lng, fraction
        });

        if (latLng == null)
            return null;

        return new LatLng((double)latLng.lat, (double)latLng.lng);
    }

    /// <summary>
    /// Returns whether the given point lies inside the Polygon.
    /// </summary>
    /// <param name="point">LatLng of the point to be tested.</param>
    /// <param name="polygon">Polygon</param>
    /// <returns>True if point inside polygon, otherwise false.</returns>
    public bool? IsPointInPolygon(LatLng point, Polygon polygon)
    {
        string pathJson = polygon.Paths.ToJsonList();
        bool? inPolygon = (bool)Host.InvokeMember("google.maps.geometry.poly.containsLocation", new object[] { point.Lat, point.Lng, pathJson });
        return inPolygon;
    }

    /// <summary>
    /// Returns whether the given point lies on or near to a polyline, within a specified tolerance.
    /// </summary>
    /// <param name="point">LatLng</param>
    /// <param name="path">Polyline</param>
    /// <param name="tolerance">the maximum distance in meters that the point can be from the nearest segment of the polyline, in order to be considered "on"</param>
    public bool? IsNearPolyline(LatLng point, Polyline path, double tolerance)
    {
        string pathJson = path.Path.ToJson();
        bool? onEdge = (bool)Host.InvokeMember("google.maps.geometry.poly.isLocationOnEdge", new object[] { point.Lat, point.Lng, pathJson, tolerance });
        return onEdge;
    }

    /// <summary>
    /// Returns whether the given point lies on or near a Polygon edge, within a specified tolerance.
    /// </summary>
    /// <param name="point">LatLng</param>
    /// <param name="polygon">Polygon</param>
    /// <param name="tolerance">the maximum distance in meters that the point can be from the nearest edge of the polygon, in order to be considered "on"</param>
    public bool? IsNearPolygon(LatLng point, Polygon polygon, double tolerance)
    {
        string pathJson = polygon.Paths.ToJsonList();
        bool? onEdge = (bool)Host.InvokeMember("google.maps.geometry.poly.isLocationOnEdge", new object[] { point.Lat, point.Lng, pathJson, tolerance });
        return onEdge;
    }
}
