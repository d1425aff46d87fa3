/*
 * Converts between screen points and LatLng coordinates through the MapBridge it is given, and
 * requires the wrapped map to be initialized before each conversion.
 */
using System.Drawing;

using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Math
{
    public class MathService
    {
        private readonly MapBridge mapBridge;

        internal MathService(MapBridge bridge) => mapBridge = bridge;

        public LatLng ConvertPointToLatLng(Point point)
        {
            // Runs before every conversion, in both directions.
            mapBridge.Wrapped.EnsureInitialized();
            return mapBridge.ToLatLng((double)point.X, (double)point.Y);
        }

        public Point ConvertLatLngToPoint(LatLng latLng)
        {
            mapBridge.Wrapped.EnsureInitialized();
            return mapBridge.ToPoint(latLng.Lat, latLng.Lng);
        }
    }
}
