namespace Calvobex.GoogleMap.Places.Result
{
    /// <summary>
    /// The status of the place service response.
    /// </summary>
    public enum PlaceServiceStatusOption
    {
        /// <summary>
        /// No error occurred; place was successfully detected and at least one result was returned.
        /// </summary>
        Ok,

        /// <summary>
        /// Search was successful but returned no results. 
        /// This may occur if the search was passed a bounds in a remote location..
        /// </summary>
        ZeroResults,

        /// <summary>
        /// The PlaceServiceRequest provided was invalid.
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
        /// Error..
        /// </summary>
        Error,

        /// <summary>
        /// A place search could not be processed due to a server error.
        /// The request may succeed if you try again.
        /// </summary>
        UnknownError
    }
}
