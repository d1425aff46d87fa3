/*
 * Mapsui tile layer that keeps the tile source it was created with reachable through Source.
 */
using BruTile;

namespace iSiMAN5.App.Controls.Map.Layers
{
    internal class TileLayer : Mapsui.Layers.TileLayer
    {
        public TileLayer(ITileSource source) : base(source)
        {
            Source = source;
        }

        public ITileSource Source { get; }
    }
}
