/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Results.VehicleTypeOption" />
///     objects to and from various other representations.
/// </summary>
internal class ParseVehicleTypeHelper
{
    /// <summary>
    ///     String to <see cref="Calvobex.GoogleMap.Directions.Results.VehicleTypeOption" />
    /// </summary>
    /// <param name="itemString">
    ///     String to parse
    /// </param>
    /// <returns>
    ///     A <see cref="Calvobex.GoogleMap.Directions.Results.VehicleTypeOption" />
    ///     if successful or null otherwise
    /// </returns>
    internal static Calvobex.GoogleMap.Directions.Results.VehicleTypeOption? ParseVehicleType(string itemString)
    {
        int? i = TokenHelper.ParseNullableInt(itemString);
        return i.HasValue ? (Calvobex.GoogleMap.Directions.Results.VehicleTypeOption?)i.GetValueOrDefault() : null;
    }
}
