namespace Calvobex.GoogleMap.Elevation
{
    /// <summary>
    /// Contains the status of the elevation service response.
    /// </summary>
    public enum ElevationStatusOption
    {
        /// <summary>
        /// A valid response.
        /// </summary>
        Ok,

        /// <summary>
        /// The request was missing a required parameter.
        /// </summary>
        InvalidRequest,

        /// <summary>
        /// The requestor has exceeded quota.
        /// </summary>
        OverQueryLimit,

        /// <summary>
        /// The request was denied.
        /// </summary>
        RequestDenied,

        /// <summary>
        /// A geocoding, directions or elevation request could not be processed due to a server error. The request may succeed if you try again.
        /// </summary>
        UnknownError
    }
}
