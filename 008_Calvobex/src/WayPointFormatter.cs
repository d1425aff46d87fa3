/*
 * Formats waypoints by runtime type, choosing the address or lat/lng waypoint formatter; other
 * types and null give an empty string. A list is joined with the separator for the given level,
 * while each waypoint is formatted at level + 1. As a result, a waypoint's inner fields use the
 * level + 1 separator rather than the list's own separator.
 */
using System.Collections.Generic;
using System.Text;
using Calvobex.GoogleMap.Directions.Request;

internal class WayPointFormatter
{
    internal static string FormatWayPoint(int level, IWayPoint wayPoint)
    {
        switch (wayPoint)
        {
            case AddressWayPoint addressWayPoint:
                return AddressWayPointFormatter.FormatAddressWayPoint(level, addressWayPoint);

            case LatLngWayPoint latLngWayPoint:
                return LatLngWayPointFormatter.FormatLatLngWayPoint(level, latLngWayPoint);

            default:
                return string.Empty;
        }
    }

    internal static string FormatWayPoints(int level, List<IWayPoint> wayPoints)
    {
        if (wayPoints == null)
            return string.Empty;

        var sb = new StringBuilder();

        for (var i = 0; i < wayPoints.Count; i++)
        {
            sb.Append(FormatWayPoint(level + 1, wayPoints[i]));

            if (i < wayPoints.Count - 1)
                sb.Append(TokenHelper.GetToken(level));
        }

        return sb.ToString();
    }
}
