namespace Calvobex.GoogleMap.Maps
{
    /// <summary>
    /// Holds the vlaues for using Metric or Imperial units.
    /// </summary>
    public enum UnitSystemOption
    {
        /// <summary>
        /// Uses Metric units...
        /// </summary>
        Metric,

        /// <summary>
        /// Uses Imperial units...
        /// </summary>
        Imperial
    }
}
