using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Places.Search.NearbySearch
{
    using System;
    using System.Data;

    /// <summary>
    /// Represents a nearby search request using a bounds to limit the search.
    /// </summary>
    public class NearbySearchBoundsRequest : NearbySearchRequest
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

        public void Validate()
        {
            if (Bounds == null)
            {
                throw new NoNullAllowedException("Bounds must be not null");
            }

            if ((RankBy.HasValue) && (RankBy == RankByOption.Distance))
            {
                throw new Exception("RankBy can't be RankBy.Distance when searching using bounds");
            }
        }
    }
}
