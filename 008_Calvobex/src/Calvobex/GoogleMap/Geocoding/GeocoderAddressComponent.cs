/*
 * Holds one part of a geocoded address: long and short name forms plus type tags, each property a
 * pass-through to its field.
 */
using System.Collections.Generic;


namespace Calvobex.GoogleMap.Geocoding
{
    public class GeocoderAddressComponent
    {
        private string longName;
        private string shortName;
        private List<string> types;

        public string LongName
        {
          get { return this.longName; }
          set { this.longName = value; }
        }

        public string ShortName
        {
          get { return this.shortName; }
          set { this.shortName = value; }
        }

        /// <summary>
        /// The list is stored by reference, so the caller's list is shared, not copied.
        /// </summary>
        public List<string> Types
        {
          get { return this.types; }
          set { this.types = value; }
        }
    }
}
