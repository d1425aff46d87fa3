namespace Calvobex.GoogleMap.Styles
{
    /// <summary>
    /// The polyline dash style.
    /// </summary>
    public enum DashStyleOption
    {
        /// <summary>
        /// The polyline is drawn in a solid line.
        /// </summary>
        Solid,

        /// <summary>
        /// The polyline is drawn in a dash line.
        /// </summary>
        Dash
    }
}
