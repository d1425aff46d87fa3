/*
 * Map layer backed by a GeoJSON file and built like the DXF layer. A GeojsonProvider is created
 * lazily from FilePath whenever the file exists and is dropped when Path changes. GetMapsuiLayer
 * wraps it in a cached Mapsui layer on a worker thread. There is no file version check here.
 */
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Providers.Geojson;
using Mapsui.Layers;
using Mapsui.Providers;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MapsLayer = Mapsui.Layers.Layer;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class GeojsonLayer : VectorLayer
    {
        public GeojsonLayer() : base()
        {
            PropertyChanged += (o, e) =>
            {
                // A new Path discards the provider. Raising Provider cascades into ProviderLoaded
                // and DataColumns notifications, so bound views re-read them.
                if (e.PropertyName == nameof(Path))
                {
                    _provider = null;
                    OnPropertyChanged(nameof(Provider));
                }
                else if (e.PropertyName == nameof(Crs))
                {
                    // Keeps an existing provider's CRS in step; for example, Crs 4326 gives
                    // "EPSG:4326". A provider created later reads Crs itself.
                    if (_provider != null)
                        _provider.CRS = "EPSG:" + Crs;
                }
                else if (e.PropertyName == nameof(Provider))
                {
                    OnPropertyChanged(nameof(ProviderLoaded));
                    OnPropertyChanged(nameof(DataColumns));
                }
            };

            ContainsLine = ContainsPolygon = ContainsPoint = true;
        }

        GeojsonProvider _provider;
        [XmlIgnore]
        private GeojsonProvider Provider
        {
            get
            {
                // File existence is checked on every read, so a deleted file makes ProviderLoaded
                // false and DataColumns null.
                if (!File.Exists(FilePath))
                    _provider = null;
                else if (_provider == null)
                    _provider = new GeojsonProvider(FilePath) { CRS = "EPSG:" + Crs };

                return _provider;
            }
        }

        /// <summary>
        /// Requires ProviderLoaded to be true, because Provider is used here without a null check.
        /// </summary>
        public override List<string> GetUniquePolygonBackgroundFieldValues()
        {
            return Provider.GetUniqueFieldValues(PolygonBackgroundField);
        }

        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
                MapsuiLayer = await Task.Run(() => CreateMapsuiLayer());

            return MapsuiLayer;
        }

        [XmlIgnore]
        public override List<string> DataColumns
        {
            get
            {
                if (ProviderLoaded)
                {
                    // An empty column list is reported as null, the same as having no provider at
                    // all.
                    if (Provider.DataColumns != null && Provider.DataColumns.Count > 0)
                        return Provider.DataColumns;
                }
                return null;
            }
        }

        [XmlIgnore]
        public override bool ProviderLoaded => Provider != null;

        private ILayer CreateMapsuiLayer()
        {
            if (Provider == null)
                return null;

            // The centroid of the data's extents anchors the conversion of MinScale and MaxScale
            // into resolutions. An unset scale means no limit: 0 for the minimum, double.MaxValue
            // for the maximum.
            var baseExtend = Provider.GetExtents().Centroid.Clone();

            var data = new MapsLayer
            {
                Name = Name,
                DataSource = (IProvider)Provider,
                Enabled = IsEnabled,
                Opacity = Opacity / 100d,
                MinVisible = MinScale == null ? 0 : GlobalSphericalMercator.ScaleToResolution(MinScale.Value, baseExtend, Provider.CRS),
                MaxVisible = MaxScale == null ? double.MaxValue : GlobalSphericalMercator.ScaleToResolution(MaxScale.Value, baseExtend, Provider.CRS),
                Style = CreateStyle(baseExtend, Provider.CRS),
            };
            data.Delayer.StartWithDelay = true;
            data.Delayer.MillisecondsToWait = 100;

            return data;
        }
    }
}
