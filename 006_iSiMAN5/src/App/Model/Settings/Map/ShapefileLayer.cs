/*
 * Exposes a shapefile on disk as a map layer. A lazily built ShapefileProvider supplies the
 * geometry, column names and distinct field values. GetMapsuiLayer turns that provider into a
 * Mapsui layer once, on a worker thread. The provider and the cached column list are dropped
 * whenever Path or Crs change and are rebuilt on next access, so any read of Provider,
 * ProviderLoaded or DataColumns may open the file. Opening the provider also resets the
 * ContainsLine, ContainsPolygon and ContainsPoint flags from the file's shape type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EasyData;
using ExtendedXmlSerializer;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Providers.Shapefile;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Utilities;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class ShapefileLayer : VectorLayer
    {

        #region Properties

        // cannot be serialized due to thread locking issues during xml serialization it causes the inventory to stop loading
        private ShapefileProvider _provider;

        private readonly object _providerLock = new object();

        /// <summary>
        /// Checks the file again on every read: a missing file clears the cached provider, and an
        /// existing file either reuses it or opens a new one.
        /// </summary>
        [XmlIgnore]
        private ShapefileProvider Provider
        {
            get
            {
                lock (_providerLock)
                {
                    if (!File.Exists(FilePath))
                    {
                        _provider = null;
                    }
                    else if (_provider == null)
                    {
                        // The CRS is the EPSG code as text, e.g. a Crs of 3857 gives "EPSG:3857".
                        _provider = new ShapefileProvider(FilePath, false) { CRS = "EPSG:" + Crs.ToString() };

                        // All three flags are cleared first so that the switch below leaves exactly
                        // one of them set.
                        ContainsLine = ContainsPolygon = ContainsPoint = false;

                        switch (_provider.ShapeType)
                        {
                            case ShapeType.PolyLine:
                            case ShapeType.PolyLineZ:
                            case ShapeType.PolyLineM:
                                ContainsLine = true;
                                break;
                            case ShapeType.Polygon:
                            case ShapeType.PolygonZ:
                            case ShapeType.PolygonM:
                                ContainsPolygon = true;
                                break;
                            case ShapeType.Point:
                            case ShapeType.PointZ:
                            case ShapeType.PointM:
                            case ShapeType.Multipoint:
                            case ShapeType.MultiPointZ:
                            // Point shapes, MultiPointZ, Multipoint and any shape type not matched
                            // above all count as points.
                            default:
                                ContainsPoint = true;
                                break;
                        }
                    }
                    return _provider;
                }
            }
        }

        private List<string> _dataColumns;

        [XmlIgnore]
        public override List<string> DataColumns
        {
            get
            {
                // ProviderLoaded reads Provider, so this check alone can open the file.
                if (ProviderLoaded)
                {
                    if (_dataColumns == null)
                    {
                        var schemaTable = Provider.GetSchemaTable();
                        if (schemaTable != null)
                        {
                            // Column names come from the provider's schema table and are sorted,
                            // e.g. NAME, ID, AREA become AREA, ID, NAME. If there is no schema
                            // table, the list stays null and is tried again on the next read.
                            _dataColumns = schemaTable.AsEnumerable()
                                .Select(x => x.Field<string>("ColumnName"))
                                .OrderBy(x => x).ToList();
                        }
                    }
                }
                else
                {
                    // Forgetting the list while the file is missing means the columns are read
                    // again once the file is back.
                    _dataColumns = null;
                }
                return _dataColumns;
            }
        }


        [XmlIgnore]
        public override bool ProviderLoaded => Provider != null;

        #endregion

        public ShapefileLayer()
        {
            // A change to Path or Crs drops the provider and the columns. The Provider
            // notification then comes back through this same handler and announces ProviderLoaded
            // and DataColumns, so listeners read both again.
            PropertyChanged += delegate (object o, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Path) ||
                    e.PropertyName == nameof(Crs))
                {
                    lock (_providerLock)
                    {
                        _provider = null;
                    }
                    _dataColumns = null;
                    OnPropertyChanged(nameof(Provider));
                }
                else if (e.PropertyName == nameof(Provider))
                {
                    OnPropertyChanged(nameof(ProviderLoaded));
                    OnPropertyChanged(nameof(DataColumns));
                }
            };
        }

        /// <summary>
        /// Needs a loaded provider, because Provider is null when the file does not exist.
        /// </summary>
        public override List<string> GetUniquePolygonBackgroundFieldValues()
        {
            return Provider.GetUniqueFieldValues(PolygonBackgroundField);
        }

        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
            {
                // Dropping the provider makes CreateMapsuiLayer open the file afresh on the worker
                // thread. Later calls return the cached layer without doing so.
                lock (_providerLock)
                {
                    _provider = null;
                }
                MapsuiLayer = await Task.Run(() =>
                {
                    return CreateMapsuiLayer();
                });
            }
            return MapsuiLayer;
        }

        private ILayer CreateMapsuiLayer()
        {
            var provider = Provider;
            if (provider != null)
            {
                // The centroid of the extents is the reference point for turning map scales into
                // resolutions at 96 DPI.
                var extent = provider.GetExtents().Centroid.Clone();

                // Opacity is a percentage, e.g. 75 becomes 0.75. A missing MinScale gives a lower
                // bound of 0 and a missing MaxScale gives an upper bound of double.MaxValue, so no
                // limit applies on that side.
                var layer = new Layer
                {
                    Name = Name,
                    DataSource = provider,
                    Enabled = IsEnabled,
                    Opacity = Opacity / 100.0,
                    MinVisible = MinScale == null ? 0 : GlobalSphericalMercator.ScaleToResolution(MinScale.Value, extent, provider.CRS, 96),
                    MaxVisible = MaxScale == null ? double.MaxValue : GlobalSphericalMercator.ScaleToResolution(MaxScale.Value, extent, provider.CRS, 96),
                    Style = CreateStyle(extent, provider.CRS)
                };
                // StartWithDelay makes even the first start of the layer's Delayer wait the 100
                // ms.
                layer.Delayer.StartWithDelay = true;
                layer.Delayer.MillisecondsToWait = 100;

                return layer;
            }
            // With no file, null is returned and GetMapsuiLayer caches nothing, so the next call
            // tries again.
            return null;
        }
    }
}
