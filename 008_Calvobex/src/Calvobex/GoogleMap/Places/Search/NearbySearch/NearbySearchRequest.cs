namespace Calvobex.GoogleMap.Places.Search.NearbySearch
{
    using System;

    /// <summary>
    /// Encapsulates a nearby search request.
    /// </summary>
    public abstract class NearbySearchRequest
    {
        /// <summary>
        /// A term to be matched against all content that Google has indexed for this place, including but not limited to name, type, and address, as well as customer reviews and other third-party content.
        /// </summary>
        private string m_Keyword;

        /// <summary>
        /// The maximum price level.
        /// </summary>
        private PriceLevelOption? m_MaxPriceLevel;

        /// <summary>
        /// The minimum price level.
        /// </summary>
        private PriceLevelOption? m_MinPriceLevel;

        /// <summary>
        /// A term to be matched against all content that Google has indexed for this place.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// A value that specifies whether to return only those places that are open for business at the time the query is sent.
        /// </summary>
        private bool? m_OpenNow;

        /// <summary>
        /// The order in which results are listed.
        /// </summary>
        private RankByOption? m_RankBy;

        /// <summary>
        /// Restricts the results to places matching the specified type.
        /// </summary>
        private PlaceTypeOption? m_Type;

        /// <summary>
        /// Gets or sets the keyword.
        /// </summary>
        public string Keyword
        {
            get { return m_Keyword; }
            set { m_Keyword = value; }
        }

        /// <summary>
        /// Gets or sets the max price level.
        /// </summary>
        public PriceLevelOption? MaxPriceLevel
        {
            get { return m_MaxPriceLevel; }
            set { m_MaxPriceLevel = value; }
        }

        /// <summary>
        /// Gets or sets the min price level.
        /// </summary>
        public PriceLevelOption? MinPriceLevel
        {
            get { return m_MinPriceLevel; }
            set { m_MinPriceLevel = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Gets or sets the open now.
        /// </summary>
        public bool? OpenNow
        {
            get { return m_OpenNow; }
            set { m_OpenNow = value; }
        }

        /// <summary>
        /// Gets or sets the rank by.
        /// </summary>
        public RankByOption? RankBy
        {
            get { return m_RankBy; }
            set { m_RankBy = value; }
        }

        /// <summary>
        /// Gets or sets the place type.
        /// </summary>
        public PlaceTypeOption? Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="NearbySearchRequest"/> class from being created.
        /// </summary>
        protected NearbySearchRequest()
        {
            Keyword = null;
            MaxPriceLevel = null;
            MinPriceLevel = null;
            Name = null;
            OpenNow = null;
            RankBy = null;
            Type = null;
        }
    }
}
