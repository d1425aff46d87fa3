/*
 * Formats an optional transit route preference as its integer value through
 * TokenHelper.FormatNullableBool, with null kept as null.
 */
using Calvobex.GoogleMap.Directions.Request;

internal class TransitRoutePreferenceFormatter
{
    internal static string FormatRoutingPreference(TransitRoutePreferenceOption? transitRoutePreferenceOption)
    {
        var val = transitRoutePreferenceOption == null ? (int?)null : (int?)transitRoutePreferenceOption;

        return TokenHelper.FormatNullableBool(val);
    }
}
