namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    /// A preferred transit route.
    /// </summary>
    public enum TransitRoutePreferenceOption
    {
        /// <summary>
        /// Transit route preference: fewer transfers.
        /// </summary>
        FewerTransfers,

        /// <summary>
        /// Transit route preference: less walking.
        /// </summary>
        LessWalking
    }
}
