namespace Calvobex.GoogleMap.Events
{
    /// <summary>
    /// Which button was pressed to raise this event
    /// </summary>
    public enum MouseButtonOption
    {
        /// <summary>
        /// Unspecified...
        /// </summary>
        Unspecified,

        /// <summary>
        /// Left click
        /// </summary>
        Left,

        /// <summary>
        /// Right click
        /// </summary>
        Right
    }
}
