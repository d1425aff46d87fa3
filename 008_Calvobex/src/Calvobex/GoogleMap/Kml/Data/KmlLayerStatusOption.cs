namespace Calvobex.GoogleMap.Kml.Data
{
    /// <summary>
    /// Indicates the status of the request.
    /// </summary>
    public enum KmlLayerStatusOption
    {
        /// <summary>
        /// No error: the document was parsed successfully.
        /// </summary>
        Ok,

        /// <summary>
        /// The document was not found.
        /// </summary>
        DocumentNotFound,

        /// <summary>
        /// The document was too large.
        /// </summary>
        DocumentTooLarge,

        /// <summary>
        /// The document could not be fetched.
        /// </summary>
        FetchError,

        /// <summary>
        /// The document is invalid.
        /// </summary>
        InvalidDocument,

        /// <summary>
        /// The request is invalid.
        /// </summary>
        InvalidRequest,

        /// <summary>
        /// The document exceeded the maximum file size.
        /// </summary>
        LimitsExceeded,

        /// <summary>
        /// The document took too long to retrieve.
        /// </summary>
        TimedOut,

        /// <summary>
        /// An unknown error occurred while trying to retrieve the URL.
        /// </summary>
        Unknown
    }
}
