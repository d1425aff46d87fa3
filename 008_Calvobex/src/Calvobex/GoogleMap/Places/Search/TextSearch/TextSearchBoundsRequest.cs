using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Places.Search.TextSearch
{
    using System.Data;

    /// <summary>
    /// Represents a text search request using a bounds to limit the search.
    /// </summary>
    public class TextSearchBoundsRequest : TextSearchRequest
    {
        /// <summary>
        /// The bounds to limit the scope of the search.
        /// </summary>
        private LatLngBounds m_Bounds;

        /// <summary>
        /// Gets the bounds to limit the scope of the search.
        /// </summary>
        public LatLngBounds Bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public override void Validate()
        {
            base.Validate();

            if (Bounds == null)
            {
                throw new NoNullAllowedException("Bounds must be not null");
            }
        }
    }
}
