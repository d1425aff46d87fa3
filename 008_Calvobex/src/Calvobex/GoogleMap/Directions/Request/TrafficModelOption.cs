namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    /// Indicates traffic model to use when calculating travel time. Used to specify what assumptions to use when calculating time in traffic. Defaults to BEST_GUESS.
    /// </summary>
    public enum TrafficModelOption
    {
        /// <summary>
        /// (default) indicates that the returned duration_in_traffic should be the best estimate of travel time given what is known about both historical traffic conditions and live traffic. Live traffic becomes more important the closer the departure_time is to now.
        /// </summary>
        BestGuess,

        /// <summary>
        /// indicates that the returned duration_in_traffic should be shorter than the actual travel time on most days, though occasional days with particularly good traffic conditions may be faster than this value.
        /// </summary>
        Optimistic,

        /// <summary>
        /// indicates that the returned duration_in_traffic should be longer than the actual travel time on most days, though occasional days with particularly bad traffic conditions may exceed this value.
        /// </summary>
        Pessimistic
    }
}
