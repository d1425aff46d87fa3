/*
 * Geocoding request by address; Validate throws NoNullAllowedException when Address is null or
 * empty.
 */
using System.Data;

namespace Calvobex.GoogleMap.Geocoding.Requests
{
    public class GeocoderAddressRequest : GeocoderRequest
    {
        public string Address { get; set; }

        public void Validate()
        {
            if (string.IsNullOrEmpty(Address)) throw new NoNullAllowedException();
        }
    }
}
