using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Places.Search.TextSearch
{
    using System.Data;

    /// <summary>
    /// Encapsulates a location/radius text search.
    /// </summary>
    public class TextSearchLocationRadiusRequest : TextSearchRequest
    {
        /// <summary>
        /// The radius to use for the search.
        /// </summary>
        private int m_Radius;

        /// <summary>
        /// The location to use for the search.
        /// </summary>
        private LatLng m_Location;

        /// <summary>
        /// Gets or sets location used to limit the search.
        /// </summary>
        public LatLng Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        /// <summary>
        /// Gets or sets radius in meters (min 0, max 50000).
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
        /// Initializes a new instance of the <see cref="TextSearchLocationRadiusRequest" /> class.
        /// </summary>
        public TextSearchLocationRadiusRequest()
        {
            Location = null;
            Radius = 10000;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <exception cref="NoNullAllowedException">Location must not be null</exception>
        public override void Validate()
        {
            base.Validate();
            if (Location == null)
            {
                throw new NoNullAllowedException("Location must not be null");
            }
        }
    }
}
