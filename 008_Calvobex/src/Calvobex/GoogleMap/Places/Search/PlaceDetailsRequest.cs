namespace Calvobex.GoogleMap.Places.Search
{
    using System.Data;

    /// <summary>
    /// Encapsulates a request for a place details search.
    /// </summary>
    public class PlaceDetailsRequest
    {
        /// <summary>
        /// A textual identifier that uniquely identifies a place, returned from a Place Search.
        /// </summary>
        private string m_PlaceId;

        /// <summary>
        /// Gets A textual identifier that uniquely identifies a place, returned from a Place Search.
        /// </summary>
        public string PlaceId
        {
            get { return m_PlaceId; }
            set { m_PlaceId = value; }
        }

        /// <summary>
        /// Validates the request is well formed.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(PlaceId))
            {
                throw new NoNullAllowedException("PlaceId must be not null.");
            }
        }
    }
}
