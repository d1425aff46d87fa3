namespace Calvobex.GoogleMap.Places
{
    /// <summary>
    /// PlaceQueryStatusOption contains the status code, indicating the status of the place request.
    /// </summary>
    public enum PlacesQueryStatusOption : byte
    {
        /// <summary>
        /// [status=OK] Status: Ok
        /// </summary>
        Ok,

        /// <summary>
        /// [status=ZERO_RESULTS] Status: Zero results
        /// </summary>
        ZeroResults,

        /// <summary>
        /// [status=INVALID_REQUEST] Status: Invalid request
        /// </summary>
        InvalidRequest,

        /// <summary>
        /// [status=OVER_QUERY_LIMIT] Status: Over query limit
        /// </summary>
        OverQueryLimit,

        /// <summary>
        /// [status=REQUEST_DENIED] Status: Request denied
        /// </summary>
        RequestDenied,

        /// <summary>
        /// [status=ERROR] Status: Error
        /// </summary>
        Error,

        /// <summary>
        /// [status=UNKNOWN_ERROR] Status: Unknown error
        /// </summary>
        UnknownError
    }
}
