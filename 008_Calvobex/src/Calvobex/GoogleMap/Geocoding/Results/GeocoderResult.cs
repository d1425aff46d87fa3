/*
 * Holds one geocoding result: address parts, a formatted address, geometry, a partial-match flag,
 * a place identifier, postcode localities and type tags. The parameterless constructor sets
 * nothing, so every reference property and PartialMatch reads null until assigned, and consumers
 * must check for null before dereferencing. All properties expose their fields directly, and lists
 * are stored by reference rather than copied, so edits made through a returned list change the
 * result itself.
 */
using Calvobex.GoogleMap.Geocoding;
using System.Collections.Generic;


namespace Calvobex.GoogleMap.Geocoding.Results
{
    public class GeocoderResult
    {
        private List<GeocoderAddressComponent> addressComponentCollection;
        private string formattedAddress;
        private GeocoderGeometry geometry;
        /// <summary>
        /// Nullable so that an absent flag, which is null, stays distinct from an explicit false.
        /// </summary>
        private bool? isPartialMatch;
        private string placeId;
        private List<string> postcodeLocalityCollection;
        private List<string> typeCollection;

        public List<GeocoderAddressComponent> AddressComponentCollection
        {
          get
          {
            return this.addressComponentCollection;
          }
          set
          {
            this.addressComponentCollection = value;
          }
        }

        public string FormattedAddress
        {
          get
          {
            return this.formattedAddress;
          }
          set
          {
            this.formattedAddress = value;
          }
        }

        public GeocoderGeometry Geometry
        {
          get
          {
            return this.geometry;
          }
          set
          {
            this.geometry = value;
          }
        }

        /// <summary>
        /// The property name differs from its field isPartialMatch, and null means the value was
        /// never set.
        /// </summary>
        public bool? PartialMatch
        {
          get
          {
            return this.isPartialMatch;
          }
          set
          {
            this.isPartialMatch = value;
          }
        }

        public string PlaceId
        {
          get
          {
            return this.placeId;
          }
          set
          {
            this.placeId = value;
          }
        }

        public List<string> PostcodeLocalityCollection
        {
          get
          {
            return this.postcodeLocalityCollection;
          }
          set
          {
            this.postcodeLocalityCollection = value;
          }
        }

        public List<string> TypeCollection
        {
          get
          {
            return this.typeCollection;
          }
          set
          {
            this.typeCollection = value;
          }
        }

        public GeocoderResult()
        {
        }
    }
}
