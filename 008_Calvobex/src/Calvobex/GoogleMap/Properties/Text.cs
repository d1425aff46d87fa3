/*
 * Constant error messages for the directions request checks, kept together so that every check
 * failing the same way reports the same wording.
 */
namespace Calvobex.GoogleMap.Properties
{
    /// <summary>
    /// Messages of the request checks (DirectionsRequest).
    /// </summary>
    internal static class Text
    {
        internal const string ErrorInvalidLocation = "The origin and the destination must each be an address or a LatLng location.";
        internal const string ErrorInvalidWayPoint = "Every way point must be an address or a LatLng way point.";
        internal const string ErrorDrivingChoiceDepartureTime = "The departure time of the driving choice lies in the past.";
    }
}
