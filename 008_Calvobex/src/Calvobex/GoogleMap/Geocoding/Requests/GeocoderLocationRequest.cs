/*
 * Geocoding request by coordinates; Validate throws NoNullAllowedException only when Location is
 * null and does no range check on it.
 */
using Calvobex.GoogleMap.GeoData;
using System.Data;

namespace Calvobex.GoogleMap.Geocoding.Requests
{
    public class GeocoderLocationRequest : GeocoderRequest
    {
        public LatLng Location { get; set; }

        public void Validate()
        {
            if (Location is null) throw new NoNullAllowedException();
        }
    }
}
