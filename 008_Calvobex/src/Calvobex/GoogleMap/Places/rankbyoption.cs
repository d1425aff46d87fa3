namespace Calvobex.GoogleMap.Places
{
    /// <summary>
    /// Specifies the order in which results are listed.
    /// </summary>
    public enum RankByOption
    {
        /// <summary>
        /// Order: Distance
        /// </summary>
        Distance,

        /// <summary>
        /// Order: Prominence
        /// </summary>
        Prominence
    }
}
