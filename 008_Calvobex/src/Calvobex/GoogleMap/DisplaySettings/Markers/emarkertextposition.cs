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
        Outside,

        /// <summary>
        /// Text at the top, inside the pin head (the name the application uses).
        /// </summary>
        Top = Inside,

        /// <summary>
        /// Text below the pin (the name the application uses).
        /// </summary>
        Bottom = Outside
    }
}
