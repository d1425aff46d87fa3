namespace Calvobex.GoogleMap.Directions
{
    /// <summary>
    /// The mode of transportation used to calculate directions.
    /// (By default, DRIVING is assumed).
    /// </summary>
    public enum TravelModeOption
    {
        /// <summary>
        /// Driving mode (default). This takes into account current traffic and specifically calculates for the driving mode.
        /// </summary>
        Driving,

        /// <summary>
        /// Bicycling mode.
        /// </summary>
        Bicycling,

        /// <summary>
        /// Transit mode.
        /// </summary>
        Transit,
        /// <summary>
        /// Walking mode.
        /// </summary>
        Walking
    }
}
