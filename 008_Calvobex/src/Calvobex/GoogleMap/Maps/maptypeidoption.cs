namespace Calvobex.GoogleMap.Maps
{
    #region Enum: MapTypeIdOption...
    /// <summary>
    /// Map types asscended by google.
    /// </summary>
    public enum MapTypeIdOption
    {
        /// <summary>
        /// ROADMAP displays the default road map view. This is the default map type.
        /// </summary>
        Roadmap,

        /// <summary>
        /// SATELLITE displays Google Earth satellite images
        /// </summary>
        Satellite,

        /// <summary>
        /// HYBRID displays a mixture of normal and satellite views
        /// </summary>
        Hybrid,

        /// <summary>
        /// TERRAIN displays a physical map based on terrain information.
        /// </summary>
        Terrain,

        /// <summary>
        /// Open Street Map...
        /// </summary>
        OpenStreetMap,

        /// <summary>
        /// Road map (the name the application uses).
        /// </summary>
        Road = Roadmap
    }
    #endregion
}
