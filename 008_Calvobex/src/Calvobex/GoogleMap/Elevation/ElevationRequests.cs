using System.Collections.Generic;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Elevation
{
    /// <summary>
    /// Elevation request for a set of discrete locations.
    /// </summary>
    public class LocationElevationRequest
    {
        public List<LatLng> Locations { get; set; }
    }

    /// <summary>
    /// Elevation request for samples taken along a path.
    /// </summary>
    public class PathElevationRequest
    {
        public Path Path { get; set; }

        public int? Samples { get; set; }
    }
}
