namespace Calvobex.GoogleMap.DisplaySettings
{
    #region Interface: IDisplaySettings...
    /// <summary>
    /// Interface for display settings.
    /// </summary>
    public interface IDisplaySettings
    {
        #region Methods...
        /// <summary>
        /// Copies the values from another display settings object to this one.
        /// </summary>
        /// <param name="obj">The object to copy the values from.</param>
        void CopyFrom(object obj);
        #endregion
    }
    #endregion
}
