/*
 * Formats a transit request as four fields joined by the level's separator: departure time,
 * arrival time, transit modes and routing preference. Times and modes are formatted at level + 1,
 * so their inner parts use that level's separator.
 */
using System.Text;
using Calvobex.GoogleMap.Directions.Request;

internal class TransitFormatter
{
    internal static string FormatTransit(int level, TransitType transitType)
    {
        // A null transit gives an empty string, with no separators.
        if (transitType == null)
            return string.Empty;

        var seperator = TokenHelper.GetToken(level);
        var sb = new StringBuilder();

        sb.Append(TimestampCodec.FormatTimestamp(level + 1, transitType.DepartureTime));
        sb.Append(seperator);
        sb.Append(TimestampCodec.FormatTimestamp(level + 1, transitType.ArrivalTime));
        sb.Append(seperator);
        sb.Append(TransitModeFormatter.FormatTransitModes(level + 1, transitType.ModeCollection));
        sb.Append(seperator);
        sb.Append(TransitRoutePreferenceFormatter.FormatRoutingPreference(transitType.RoutingPreference));

        return sb.ToString();
    }
}
