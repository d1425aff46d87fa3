/*
 * Outcomes of a directions request, numbered by position from Ok at zero, so a default value reads
 * as Ok. The numbering differs from the other status enums: ZeroResults is 2 here but 1 in
 * GeocoderStatusOption. Values therefore cannot be cast between them by number.
 */
namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// The status of the directions request.
    /// </summary>
    public enum DirectionsStatusOption
    {
        /// <summary>
        /// Okay, normal status
        /// </summary>
        Ok,

        /// <summary>
        /// When no route could be found between the origin and destination..
        /// </summary>
        NotFound,
        /// <summary>
        /// When the geocoder is unable to locate the source or destination specified..
        /// </summary>
        ZeroResults,

        /// <summary>
        /// Value 3. Every later member depends on this position, so InvalidRequest is 4 and
        /// UnknownError is 7.
        /// </summary>
        MaxWaypointsExceeded,
        /// <summary>
        /// The DirectionsRequest provided was invalid.
        /// </summary>
        InvalidRequest,
        /// <summary>
        /// The webpage has gone over the requests limit in too short a period of time.
        /// </summary>
        OverQueryLimit,
        /// <summary>
        /// The webpage is not allowed to use the directions service.
        /// </summary>
        RequestDenied,
        /// <summary>
        /// A directions request could not be processed due to a server error. The request may succeed if you try again.
        /// </summary>
        UnknownError
    }
}
