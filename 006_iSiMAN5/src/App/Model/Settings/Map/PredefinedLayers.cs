/*
 * Map base layers that can be chosen without setting up a source.
 */
namespace iSiMAN5.App.Model.Settings.Map
{
    /// <summary>
    /// Predefined map layers
    /// </summary>
    /// <remarks>
    /// Note: New layers should be added before the first element which isn't fixed (currently <see cref="SachsenDops"/>) to ensure the right loading/loading of defined layers
    /// </remarks>
    public enum PredefinedLayers
    {
        /// <summary>
        /// Members get implicit values counting up from zero, so inserting a member changes the
        /// number of every member after it.
        /// </summary>
        OpenStreetMap,
        OpenStreetMapDE,
        BingRoads,
        BingAerial,
        BingHybrid,
        NrwDops,
        TopPlusOpen,
        Google,
        GoogleSatellite,
        GoogleTerrain,
        GoogleHybrid,
        SachsenDops,
        NiedersachsenDops,
    }
}
