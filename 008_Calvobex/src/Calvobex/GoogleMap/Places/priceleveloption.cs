namespace Calvobex.GoogleMap.Places
{
    /// <summary>
    /// PriceLevelOption indicates the price level of the place, on a scale of 0 to 4.
    /// </summary>
    public enum PriceLevelOption
    {
        /// <summary>
        /// [price_level=0] Price_level: Free
        /// </summary>
        Free,
        /// <summary>
        /// [price_level=1] Price_level: Inexpensive
        /// </summary>
        Inexpensive,
        /// <summary>
        /// [price_level=2] Price_level: Moderate
        /// </summary>
        Moderate,
        /// <summary>
        /// [price_level=3] Price_level: Expensive
        /// </summary>
        Expensive,

        /// <summary>
        /// [price_level=4] Price_level: VeryExpensive
        /// </summary>
        VeryExpensive
    }
}
