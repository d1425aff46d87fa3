namespace Calvobex.GoogleMap.DisplaySettings
{
    /// <summary>
    /// The mode of display.
    /// </summary>
    public enum DisplayModeOption
    {
        /// <summary>
        /// Filtering states for the features.
        /// </summary>
        Normal,

        /// <summary>
        /// Highlight state for the features.
        /// </summary>
        Highlight,

        /// <summary>
        /// Highlight state for the features (the name the application uses).
        /// </summary>
        Highlighted = Highlight
    }
}
