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
        Right,

        /// <summary>
        /// Left button (the name the application uses).
        /// </summary>
        LeftButton = Left,

        /// <summary>
        /// Right button (the name the application uses).
        /// </summary>
        RightButton = Right
    }
}
