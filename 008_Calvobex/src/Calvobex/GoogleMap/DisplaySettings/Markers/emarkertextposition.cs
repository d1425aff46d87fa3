namespace Calvobex.GoogleMap.DisplaySettings.Markers
{
    /// <summary>
    /// The position of the text.
    /// </summary>
    public enum EMarkerTextPosition
    {
        /// <summary>
        /// Inside the marker.
        /// </summary>
        Inside,

        /// <summary>
        /// Outside the marker.
        /// </summary>
        Outside
    }
}
