using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Places.Search.NearbySearch
{
    using System.Data;

    public class NearbySearchLocationRadiusRequest : NearbySearchRequest
    {
        private int m_Radius;

        private LatLng m_Location;

        /// <summary>
        /// Gets or sets the location used to limit the search.
        /// </summary>
        public LatLng Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        /// <summary>
        /// Gets or sets the Radius.
        /// </summary>
        public int Radius
        {
            get { return m_Radius; }
            set
            {
                if (value < 0)
                {
                    m_Radius = 0;
                }
                else if (value > 50000)
                {
                    m_Radius = 50000;
                }
                else
                {
                    m_Radius = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NearbySearchLocationRadiusRequest" /> class.
        /// </summary>
        public NearbySearchLocationRadiusRequest()
        {
            Location = null;
            Radius = 10000;
        }

        public void Validate()
        {
            if (Location == null)
            {
                throw new NoNullAllowedException("Location must not be null");
            }
        }
    }
}
