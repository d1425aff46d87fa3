/*
 * Geocoding request by PlaceId; Validate throws NoNullAllowedException when PlaceId is null or
 * empty.
 */
using System.Data;

namespace Calvobex.GoogleMap.Geocoding.Requests
{
    public class GeocoderPlaceIdRequest : GeocoderRequest
    {
        public string PlaceId { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(PlaceId)) throw new NoNullAllowedException();
        }
    }
}
