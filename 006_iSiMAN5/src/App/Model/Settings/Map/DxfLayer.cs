/*
 * Map layer backed by a DXF file. A DxfProvider is created lazily from FilePath once the file
 * exists and its version is AutoCad2004 or newer, and it is dropped whenever Path changes.
 * GetMapsuiLayer wraps the provider in a Mapsui layer on a worker thread and caches the result.
 * Crs is kept as a bare code and prefixed with "EPSG:" for the provider.
 */
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using Mapsui.Layers;
using Mapsui.Providers;
using netDxf;
using netDxf.Header;
using melreRex.App.Controls.Map.Providers.Dxf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MapsLayer = Mapsui.Layers.Layer;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class DxfLayer : VectorLayer
    {
        public DxfLayer() : base()
        {
            // A new Path discards the provider and raises Provider, which in turn raises
            // ProviderLoaded and DataColumns so that bindings re-read them. If the file exists but
            // is older than the supported version, the handler throws and the exception reaches
            // the code that set Path.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Path))
                {
                    _provider = null;
                    OnPropertyChanged(nameof(Provider));

                    if (!string.IsNullOrEmpty(Path) && File.Exists(Path) && !IsValidVersion(Path))
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.UnsupportedDxfVersion"));
                }
                else if (e.PropertyName == nameof(Crs))
                {
                    // Crs 4326 becomes "EPSG:4326" on an existing provider. A provider created
                    // later reads Crs itself.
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

        DxfProvider _provider;
        [XmlIgnore]
        private DxfProvider Provider
        {
            get
            {
                // Checked on every read. If the file disappears, the cached provider is cleared
                // and null is returned, so ProviderLoaded turns false.
                if (!File.Exists(FilePath))
                    _provider = null;
                else if (_provider == null && IsValidVersion(FilePath))
                    _provider = new DxfProvider(FilePath) { CRS = "EPSG:" + Crs };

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

            // The centroid of the extents is the reference point for turning scales into
            // resolutions. If the extents or the centroid are missing, a default Point is used.
            var baseExtend = Provider.GetExtents()?.Centroid?.Clone() ?? new Mapsui.Geometries.Point();

            // MinScale and MaxScale are optional. If neither is set, the visible range runs from
            // resolution 0 to double.MaxValue, so the layer shows at every zoom.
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
        private static bool IsValidVersion(string path)
        {
            // The file must exist and report AutoCad2004 or newer. Older files return false, so no
            // provider is ever created for them.
            if (File.Exists(path) && DxfDocument.CheckDxfFileVersion(path) >= DxfVersion.AutoCad2004)
                return true;

            return false;
        }
    }
}
