/*
 * Holds the location data of a geocoding result: a point, two LatLngBounds areas and an optional
 * location type, each property passing straight through to its field without validation.
 */
using Calvobex.GoogleMap.GeoData;


namespace Calvobex.GoogleMap.Geocoding
{
    public class GeocoderGeometry
    {
        private LatLngBounds bounds;
        private LatLng location;
        /// <summary>
        /// Nullable so that a missing location type stays distinct from every enum value.
        /// </summary>
        private GeocoderLocationOption? locationType;
        private LatLngBounds viewPort;

        public LatLngBounds Bounds
        {
          get { return this.bounds; }
          set { this.bounds = value; }
        }

        public LatLng Location
        {
          get { return this.location; }
          set { this.location = value; }
        }

        public GeocoderLocationOption? LocationType
        {
          get { return this.locationType; }
          set { this.locationType = value; }
        }

        public LatLngBounds Viewport
        {
          get { return this.viewPort; }
          set { this.viewPort = value; }
        }
    }
}
