/*
 * Kinds of map layer source that a layer edit tab can have.
 */
namespace iSiMAN5.App.Model.Settings.Map
{
    public enum LayerSource
    {
        Predefined,
        XYZ,
        WMS,
        WMTS,
        Vector,
        Raster
    }
}
