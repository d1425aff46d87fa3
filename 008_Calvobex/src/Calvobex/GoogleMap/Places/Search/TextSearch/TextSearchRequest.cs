namespace Calvobex.GoogleMap.Places.Search.TextSearch
{
    using System;
    using System.Data;

    /// <summary>
    /// Serves as a base class for text search requests.
    /// </summary>
    public abstract class TextSearchRequest
    {
        /// <summary>
        /// The search query (must not be null).
        /// </summary>
        private string m_Query;

        /// <summary>
        /// The type of feature to filter by.
        /// </summary>
        private PlaceTypeOption m_Type;

        /// <summary>
        /// Gets or sets the search query (must not be null).
        /// </summary>
        public string Query
        {
            get { return m_Query; }
            set { m_Query = value; }
        }

        /// <summary>
        /// Gets or sets the type of feature to filter by.
        /// </summary>
        public PlaceTypeOption Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="TextSearchRequest"/> class from being created.
        /// </summary>
        protected TextSearchRequest()
        {
            Query = null;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <exception cref="NoNullAllowedException">Query must not be null.</exception>
        public virtual void Validate()
        {
            if (string.IsNullOrEmpty(Query))
            {
                throw new NoNullAllowedException("Query must not be null.");
            }
        }
    }
}
