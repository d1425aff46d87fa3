namespace Calvobex.GoogleMap.Geocoding
{
    /// <summary>
    /// Holds the status of the geocoding request.
    /// </summary>
    public enum GeocoderStatusOption
    {
        /// <summary>
        /// No errors occurred; the address was successfully parsed and at least one geocode was returned.
        /// </summary>
        Ok,

        /// <summary>
        /// Holds the status of the geocoder unable to locate the source or destination....
        /// </summary>
        ZeroResults,

        /// <summary>
        /// The GeocoderRequest provided was invalid.
        /// </summary>
        InvalidRequest,

        /// <summary>
        /// The webpage has gone over the requests limit in too short a period of time.
        /// </summary>
        OverQueryLimit,

        /// <summary>
        /// The webpage is not allowed to use the geocoder.
        /// </summary>
        RequestDenied,

        /// <summary>
        /// Error...
        /// </summary>
        Error,

        /// <summary>
        /// A geocoding or directions request could not be processed due to a server error. The request may succeed if you try again.
        /// </summary>
        UnknownError
    }
}
