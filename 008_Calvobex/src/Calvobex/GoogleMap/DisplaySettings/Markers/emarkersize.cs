namespace Calvobex.GoogleMap.DisplaySettings.Markers
{
    /// <summary>
    /// The overall size of the marker.
    /// </summary>
    public enum EMarkerSize
    {
        /// <summary>
        /// Small size.
        /// </summary>
        Small,

        /// <summary>
        /// Medium size.
        /// </summary>
        Medium,

        /// <summary>
        /// Large size.
        /// </summary>
        Large,

        /// <summary>
        /// Extra large size.
        /// </summary>
        ExtraLarge,

        /// <summary>
        /// The usual size (the name the application uses).
        /// </summary>
        Normal = Medium
    }
}
