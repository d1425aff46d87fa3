/*
 * Holds the settings of a raster map layer and builds a Mapsui layer from them on a background
 * task. When every file ends in .mbtiles, the first file becomes a tile layer. Otherwise, a
 * provider chosen by the one extension that all files share backs a plain layer. The provider is
 * cached until ClearProvider is called, and the built layer is kept in MapsuiLayer. Scale limits
 * become resolutions at 96 dpi, and a null limit leaves that side unbounded.
 */
extern alias sqlitenet;
using BruTile;
using BruTile.Cache;
using BruTile.MbTiles;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Providers;
using iSiMAN5.App.Controls.Map.Providers.Raster;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using sqlitenet::SQLite;
using System.Xml.Serialization;
using TileLayer = iSiMAN5.App.Controls.Map.Layers.TileLayer;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class RasterLayer : BaseLayer
    {
        private List<string> files = new List<string>();
        private int crs;
        private int? minScale;
        private int? maxScale;
        private IProvider _provider;

        /// <summary>
        /// Files and Crs also raise a change for Provider, but they leave _provider as it is, so a
        /// new provider is only built after ClearProvider. Equals here compares the list reference,
        /// so changing the list in place raises nothing.
        /// </summary>
        public List<string> Files { get { return files; } set { if (Equals(Files, value)) return; files = value; OnPropertyChanged("Provider"); OnPropertyChanged("Files"); } }
        public int Crs { get { return crs; } set { if (crs == value) return; crs = value; OnPropertyChanged("Provider"); OnPropertyChanged("Crs"); } }
        public int? MinScale { get { return minScale; } set { if (MinScale == value) return; minScale = value; OnPropertyChanged("MinScale"); } }
        public int? MaxScale { get { return maxScale; } set { if (MaxScale == value) return; maxScale = value; OnPropertyChanged("MaxScale"); } }

        [XmlIgnore]
        private IProvider Provider { get { if (_provider == null) _provider = CreateProvider(); return _provider; } }
        public override LayerSource SourceType { get { return LayerSource.Raster; } }

        /// <summary>
        /// The layer is built once and then reused, so later setting changes do not rebuild it
        /// through this method.
        /// </summary>
        public async override Task<ILayer> GetMapsuiLayer() { if (MapsuiLayer == null) MapsuiLayer = await Task.Run(() => { return CreateMapsuiLayer(); }); return MapsuiLayer; }
        public void ClearProvider() { _provider = null; }

        public RasterLayer() { }
        
        private Mapsui.Layers.ILayer CreateMapsuiLayer()
        {
            if (Files.Count > 0)
            {
                // The ToLower call makes the match case-insensitive, and a mixed list skips this
                // branch.
                if (Files.All(x => { return Path.GetExtension(x).ToLower() == ".mbtiles"; }))
                {
                    // Only the first file is used. If it is missing, control falls to Provider,
                    // which gives null for .mbtiles files, so the method returns null.
                    string file = Files.First();
                    if (File.Exists(file))
                    {
                        MbTilesTileSource mbTilesTileSource = new MbTilesTileSource(new SQLiteConnectionString(file, true));
                        return new TileLayer(mbTilesTileSource)
                        {
                            Name = Name,
                            Enabled = IsEnabled,
                            Opacity = Opacity / 100d,
                            MinVisible = MinScale == null ? 0 : GlobalSphericalMercator.ScaleToResolution((int)MinScale, null, null, 96),
                            MaxVisible = MaxScale == null ? double.MaxValue : GlobalSphericalMercator.ScaleToResolution((int)MaxScale, null, null, 96)
                        };
                    }
                }
            }

            if (Provider != null)
            {
                return new Layer()
                {
                    Name = Name,
                    DataSource = Provider,
                    Enabled = IsEnabled,
                    Opacity = Opacity / 100d,
                    MinVisible = MinScale == null ? 0 : GlobalSphericalMercator.ScaleToResolution((int)MinScale, null, null, 96),
                    MaxVisible = MaxScale == null ? double.MaxValue : GlobalSphericalMercator.ScaleToResolution((int)MaxScale, null, null, 96),
                    Style = null
                };
            }

            return null;
        }
        private IProvider CreateProvider()
        {
            if (Files.Count > 0)
            {
                // The Count guard matters because All is true on an empty list, which would
                // otherwise produce a JpegProvider with no files.
                if (Files.All(x => { return Path.GetExtension(x).ToLower() == ".jpg"; })) return new JpegProvider(Files, Crs);
                if (Files.All(x => { return Path.GetExtension(x).ToLower() == ".png"; })) return new PngProvider(Files, Crs);
                if (Files.All(x => { return Path.GetExtension(x).ToLower() == ".tif"; })) return new TiffProvider(Files, Crs);
            }

            return null;
        }
    }
}
