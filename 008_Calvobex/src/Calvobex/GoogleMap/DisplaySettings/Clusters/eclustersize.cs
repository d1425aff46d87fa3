namespace Calvobex.GoogleMap.DisplaySettings.Clusters
{
    /// <summary>
    /// The overall size of markers in the cluster.
    /// </summary>
    public enum EClusterSize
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
        /// Super large size.
        /// </summary>
        SuperLarge
    }
}
