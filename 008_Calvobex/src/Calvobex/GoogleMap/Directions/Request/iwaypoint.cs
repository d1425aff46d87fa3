namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    /// Interface for waypoint objects.
    /// </summary>
    public interface IWayPoint
    {
        /// <summary>
        /// Default value is true.
        /// </summary>
        bool Stopover { get; set; }
    }
}
