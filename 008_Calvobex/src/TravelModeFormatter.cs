/*
 * Formats an optional travel mode as a nullable integer through TokenHelper.FormatNullableBool.
 */
using Calvobex.GoogleMap.Directions;

internal class TravelModeFormatter
{
    internal static string FormatTravelMode(TravelModeOption? travelModeOption)
    {
        var val = travelModeOption == null ? (int?)null : (int?)travelModeOption;

        return TokenHelper.FormatNullableBool(val);
    }
}
