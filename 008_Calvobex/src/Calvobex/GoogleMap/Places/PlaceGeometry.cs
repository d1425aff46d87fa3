/*
 * Holds a place's position as one point, plus bounds for its viewport, with both as settable
 * properties.
 */
namespace Calvobex.GoogleMap.Places
{
    public class PlaceGeometry
    {
        private Calvobex.GoogleMap.GeoData.LatLng location;
        private Calvobex.GoogleMap.GeoData.LatLngBounds viewport;

        public Calvobex.GoogleMap.GeoData.LatLng Location { get { return location; } set { location = value; } }
        public Calvobex.GoogleMap.GeoData.LatLngBounds Viewport { get { return viewport; } set { viewport = value; } }
    }
}
