namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    /// One or more preferred modes of transit.
    /// </summary>
    public enum TransitModeOption
    {
        /// <summary>
        /// Transit mode bus.
        /// </summary>
        Bus,

        /// <summary>
        /// Transit mode rail.
        /// </summary>
        Rail,

        /// <summary>
        /// Transit mode subway.
        /// </summary>
        Subway,

        /// <summary>
        /// Transit mode train.
        /// </summary>
        Train,

        /// <summary>
        /// Transit mode tram.
        /// </summary>
        Tram
    }
}
