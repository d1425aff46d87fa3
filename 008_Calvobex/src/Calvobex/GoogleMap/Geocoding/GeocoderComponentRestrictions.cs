/*
 * Holds five optional string values for administrative area, country, locality, postal code and
 * route, grouped in one object. Each property simply reads or writes its backing field with no
 * checks, so an unset value stays null and any assigned string is kept as given.
 */
namespace Calvobex.GoogleMap.Geocoding
{
    public class GeocoderComponentRestrictions
    {
        private string administrativeArea;
        private string country;
        private string locality;
        private string postalCode;
        private string route;

        public string AdministrativeArea
        {
          get { return this.administrativeArea; }
          set { this.administrativeArea = value; }
        }

        public string Country
        {
          get { return this.country; }
          set { this.country = value; }
        }

        public string Locality
        {
          get { return this.locality; }
          set { this.locality = value; }
        }

        public string PostalCode
        {
          get { return this.postalCode; }
          set { this.postalCode = value; }
        }

        public string Route
        {
          get { return this.route; }
          set { this.route = value; }
        }
    }
}
