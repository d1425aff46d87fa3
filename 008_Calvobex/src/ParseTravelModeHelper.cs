/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.TravelModeOption" />
///     objects to and from various other representations.
/// </summary>
internal class ParseTravelModeHelper
{
    /// <summary>
    ///     String to <see cref="Calvobex.GoogleMap.Directions.TravelModeOption" />
    /// </summary>
    /// <param name="itemString">
    ///     String to parse
    /// </param>
    /// <returns>
    ///     A <see cref="Calvobex.GoogleMap.Directions.TravelModeOption" />
    ///     if successful or null otherwise
    /// </returns>
    internal static Calvobex.GoogleMap.Directions.TravelModeOption? ParseTravelMode(string itemString)
    {
        int? i = TokenHelper.ParseNullableInt(itemString);
        return i.HasValue ? (Calvobex.GoogleMap.Directions.TravelModeOption?)i.GetValueOrDefault() : null;
    }
}
